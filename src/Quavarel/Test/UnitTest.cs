using System;

namespace Quavarel.Test
{
	/// <summary>
	/// Custom method attribute to mark methods as a unit test ("[UnitTest]"). Use this to determine which
	/// tests to enable on any UnitTestRunner you make.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class UnitTest : Attribute
	{
		#region Protected Properties and Fields
		protected string description;
		#endregion

		#region Public Fields
		/// <summary>
		/// Optional free text that stays null unless set in the attribute usage.
		/// </summary>
		public string Description { get { return description; } set { description = value; } }
		#endregion
	}
}
