/*
 * Keyed string storage by tag and optional user ID, with plain and secure variants and a
 * secure-failure callback.
 */
using System;

namespace Swrve
{
    public interface ISwrveStorage
    {
        void Save(string tag, string data, string userId = null);
        string Load(string tag, string userId = null);
        void Remove(string tag, string userId = null);
        void SetSecureFailedListener(Action callback);
        void SaveSecure(string tag, string data, string userId = null);
        string LoadSecure(string tag, string userId = null);
    }
}
