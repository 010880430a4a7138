namespace Quavarel.Sideloading
{
    /// <summary>
    /// The kinds of sideloaded files, as catalogues name them.
    /// </summary>
    public class SLAssetType
    {
        public static class types
        {
            public const string Catalogue = "catalogue";
            public const string Text = "text";
            public const string Texture = "texture";
            public const string AssetBundle = "assetbundle";
        }
    }
}
