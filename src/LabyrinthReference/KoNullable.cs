using System;

namespace LabyrinthReference
{
	/// <summary>A value that may be absent, in a form the serializers keep (System.Nullable is not saved by Unity).</summary>
	[Serializable]
	public class KoNullable<T> where T : struct
	{
		public bool hasValue;
		public T value;

		public KoNullable()
		{
		}

		public KoNullable(T value)
		{
			this.value = value;
			hasValue = true;
		}

		public bool HasValue
		{
			get { return hasValue; }
		}

		public T Value
		{
			get
			{
				if (!hasValue)
				{
					throw new InvalidOperationException("KoNullable has no value");
				}
				return value;
			}
		}
	}
}
