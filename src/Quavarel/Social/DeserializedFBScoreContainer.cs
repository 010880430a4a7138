/*
 * Wraps an array of FBScore entries under a serializable "data" field.
 */
using System;
namespace Quavarel.Social
{
    [Serializable]
    public class DeserializedFBScoreContainer
    {
        public FBScore[] data;
    }
}
