/*
 * Turns purchase and shop events into app reactions. OnEnable subscribes handlers to events on
 * IAPManager and ShopManager, and OnDisable removes them, so the handlers run only while this
 * component is enabled. A successful purchase starts a coroutine that re-fetches "/users" and
 * stores the response body, then shows a localized message for three known product ids. A failed
 * purchase maps the error string to localized text. Messages appear only when a ShopManager
 * instance exists.
 */
using System.Collections;
using UnityEngine;

namespace SIS
{
    // The purpose of this script is to translate from the purchase and shop manager to state that your app can use.
    // Unlock features or content inside your app here.
    public class IAPListener : MonoBehaviour
    {

        #region Lifecycle

        void OnEnable()
        {
            IAPManager.purchaseSucceededEvent += this.HandleSuccessfulPurchase;
            IAPManager.purchaseFailedEvent += this.HandleFailedPurchase;
            ShopManager.itemSelectedEvent += this.HandleSelectedItem;
            ShopManager.itemDeselectedEvent += this.HandleDeselectedItem;
        }

        /// <summary>
        /// Removing the same handlers that OnEnable added stops the manager events from calling a
        /// disabled or destroyed listener.
        /// </summary>
        void OnDisable()
        {
            IAPManager.purchaseSucceededEvent -= this.HandleSuccessfulPurchase;
            IAPManager.purchaseFailedEvent -= this.HandleFailedPurchase;
            ShopManager.itemSelectedEvent -= this.HandleSelectedItem;
            ShopManager.itemDeselectedEvent -= this.HandleDeselectedItem;
        }

        #endregion

        #region Event handling

        public void HandleSuccessfulPurchase(string id)
        {

            if (IAPManager.isDebug)
                Debug.Log("IAPListener reports: HandleSuccessfulPurchase: " + id);

            // The message below is shown without waiting for this request to finish.
            StartCoroutine(RefreshUser());

            // Only these three ids show a message. Any other id still triggers the refresh but
            // displays nothing.
            switch (id)
            {
                case "ark_x1":
                    ShowMessage("Purchased_1_ark");
                    break;
                case "ark_x3":
                    ShowMessage("Purchased_3_ark");
                    break;
                case "ark_x5":
                    ShowMessage("Purchased_5_ark");
                    break;
            }
        }

        private IEnumerator RefreshUser(){
            var http = new Dalnolin.Http.DalnolinHttp(new Dalnolin.Http.Http(), null);
            var parameters = new Dalnolin.Params.Params();
            // Yielding here suspends the coroutine until the request completes, so the response
            // body is read only after that.
            yield return http.Get(parameters.ApiUrl + "/users");
            var s = new Dalnolin.Utils.UserStorage();
            s.SaveUserInfo(http.response.Body);
        }

		private void ShowMessage(string text){
			// Without a ShopManager instance, the message is silently dropped.
			if (ShopManager.GetInstance ()) {
				ShopManager.ShowMessage (Mgl.I18n.Instance.__(text));
			}
		}

		private void HandleFailedPurchase(string error)
		{
			Debug.Log (error);
			// Known error codes are replaced by localized text under the same key. Any other
			// string, such as "NetworkError", falls back to the "InternalError" text.
			switch(error){
				case "UserCancelled":
					error = Mgl.I18n.Instance.__ ("UserCancelled");
					break;
				case "PurchasingUnavailable":
					error = Mgl.I18n.Instance.__ ("PurchasingUnavailable");
					break;
				case "ProductUnavailable":
					error = Mgl.I18n.Instance.__ ("ProductUnavailable");
					break;
				case "SignatureInvalid":
					error = Mgl.I18n.Instance.__ ("SignatureInvalid");
					break;
				case "ExistingPurchasePending":
					error = Mgl.I18n.Instance.__ ("ExistingPurchasePending");
					break;
				case "Billing is not available.":
					error = Mgl.I18n.Instance.__ ("Billing is not available.");
					break;
				default :
					error = Mgl.I18n.Instance.__ ("InternalError");
					break;
			}
			if (ShopManager.GetInstance ()) {
				ShopManager.ShowMessage (error);
			}
		}

        private void HandleSelectedItem(string id)
        {
            if (IAPManager.isDebug)
                Debug.Log("Selected: " + id);
        }

        private void HandleDeselectedItem(string id)
        {
            if (IAPManager.isDebug)
                Debug.Log("Deselected: " + id);
        }

        #endregion

    }
}
