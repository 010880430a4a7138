// Stand-in for Unity IAP's store extensions: IExtensionProvider, IStoreExtension and the Apple one the game asks for (RestoreTransactions).
using System;

namespace UnityEngine.Purchasing
{
    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }
}
