using Quavarel;

namespace Catastrophe
{
	/// <summary>Tells whether the device is a weak one, on which the game leaves out some effects.</summary>
	public class LowEndDeviceManager
	{
		static LowEndDeviceManager sInstance;

		public static LowEndDeviceManager instance
		{
			get { return sInstance ?? (sInstance = new LowEndDeviceManager()); }
		}

		public bool isLowEndDevice()
		{
			return KoHardwareCaps.CurrentDevicePerformance == KoHardwareCaps.DevicePerformance.Low;
		}
	}
}
