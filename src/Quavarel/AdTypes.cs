namespace Quavarel
{
	// Used by the Ad Manager class to keep track of the the different types of ad sources
    public enum AdTypes
    {
        /// <summary>
        /// V4VC is 0, the default value of an unset field.
        /// </summary>
        V4VC,
        Video
    }
}
