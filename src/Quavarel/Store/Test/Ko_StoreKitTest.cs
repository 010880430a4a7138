/*
 * Offers an on-screen debug panel for driving a Ko_StoreManager by hand. Start hooks the manager's
 * success and failure listeners to log purchase results. OnGUI shows one init button until
 * InitCompleted is true. After that it lists products with purchase and restore buttons in a left
 * column, and the selected product with a buy button in a right column. Picking a product only
 * records its defaultID in currentProduct, and the buy button reads it back.
 */
using UnityEngine;

namespace Quavarel.Store.Test
{
    public class Ko_StoreKitTest : MonoBehaviour
    {
        #region variables

        [SerializeField]
        private Ko_StoreManager storeManager = null;

        /// <summary>
        /// Holds the defaultID of the last product button pressed. It starts empty, so the right
        /// column stays blank until GetProduct returns a product for it.
        /// </summary>
        private string currentProduct = string.Empty;

        #endregion

        #region unity

        void Start()
        {
            // With no manager assigned, no callbacks are attached and OnGUI draws nothing.
            if (storeManager != null)
            {
                storeManager.purchaseSuccessListener += Success;
                storeManager.purchaseFailureListener += Failure;
            }
        }

        #endregion

        #region callbacks

        private void Success(string info, string receiptID = "", string receipt = "", bool isRestored = false)
        {
            Debug.Log(info + " purchased");
        }

        private void Failure(string info, Ko_StoreManager.ErrorCode errorCode)
        {
            Debug.Log(info + " failed, with code: " + errorCode);
        }

        /// <summary>
        /// Immediate-mode GUI can run several times a frame, so the whole layout is rebuilt on each
        /// call from the manager's current state.
        /// </summary>
        private void OnGUI()
        {
            if (storeManager != null)
            {
                if (storeManager.InitCompleted == false)
                {
                    if (GUILayout.Button("INIT STORE", GUILayout.Width(200f), GUILayout.Height(200f)))
                    {
                        storeManager.Init();
                    }
                }
                else
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.BeginVertical();
                    for (int i = 0; i < storeManager.Products.Length; i++)
                    {
                        // Column width uses integer division of Screen.width, so 1081 pixels gives
                        // 540.
                        if (GUILayout.Button(storeManager.Products[i].name, GUILayout.Width(Screen.width / 2), GUILayout.Height(100f)))
                        {
                            currentProduct = storeManager.Products[i].defaultID;
                        }
                    }
                    GUILayout.FlexibleSpace();
                    // These fixed product IDs go straight to PurchaseProduct, bypassing both the
                    // product list and currentProduct.
                    if (GUILayout.Button("TEST PURCHASE SUCCESS", GUILayout.Width(Screen.width / 2), GUILayout.Height(200f)))
                    {
                        storeManager.PurchaseProduct("android.test.purchased");
                    }
                    if (GUILayout.Button("TEST PURCHASE FAILURE", GUILayout.Width(Screen.width / 2), GUILayout.Height(200f)))
                    {
                        storeManager.PurchaseProduct("android.test.canceled");
                    }
                    if (GUILayout.Button("RESTORE PURCHASES", GUILayout.Width(Screen.width / 2), GUILayout.Height(200f)))
                    {
                        storeManager.RestorePurchases();
                    }
                    // Each Begin call must be matched by its End in reverse order, or GUILayout's
                    // groups mismatch.
                    GUILayout.EndVertical();
                    GUILayout.BeginVertical();
                    var selectedPurchase = storeManager.GetProduct(currentProduct);
                    if (selectedPurchase != null)
                    {
                        GUILayout.Label(selectedPurchase.ToString());
                        if (GUILayout.Button("BUY", GUILayout.Width(Screen.width / 2), GUILayout.Height(200f)))
                        {
                            storeManager.PurchaseProduct(currentProduct);
                        }
                    }
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                }
            }
        }


        #endregion
    }
}
