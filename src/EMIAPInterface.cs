/*
 * A MonoBehaviour singleton that fronts in-app purchasing: its public methods forward requests to
 * private static bridge methods, and its private On handlers take JSON strings, turn them into
 * EMIAPProduct or EMIAPTransaction objects and raise the matching C# event. Awake publishes the
 * instance through mainIAPInterface, and Start later hands the GameObject's name to the setup
 * bridge. Purchased and restored transactions are registered as in progress before subscribers see
 * them. As written, the bridge methods do nothing or return false or null.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.MiniJSON;

public class EMIAPInterface : MonoBehaviour {
	
	/// <summary>
	/// The success and failure signatures for the product request come in a pair: the success
	/// callback gets the parsed products, and the failure callback gets no detail.
	/// </summary>
	public delegate void EMIAPProductRequestFinished (List<EMIAPProduct> products);
	public delegate void EMIAPProductRequestFailed ();
	public delegate void EMIAPProductPurchased (EMIAPTransaction transaction);
	public delegate void EMIAPProductPurchaseFailed (EMIAPTransaction transaction);
	public delegate void EMIAPProductRestored(EMIAPTransaction transaction);
	
	public event EMIAPProductRequestFinished productRequestFinished;
	public event EMIAPProductRequestFailed productRequestFailed;
	public event EMIAPProductPurchased productPurchased;
	public event EMIAPProductPurchaseFailed productPurchaseFailed;
	public event EMIAPProductRestored productRestored;
	
	/// <summary>
	/// Each Awake overwrites this, so with several instances the last one to wake wins. It stays
	/// null until some instance has woken.
	/// </summary>
	private static EMIAPInterface mMainIAPInterface = null;
	
	private static void EMIAPInterfaceSetup(string gameObjectName) {
	}
	
	private static bool EMIAPInterfaceCanMakePayments() {
		return false;
	}
	
	private static void EMIAPInterfaceRequestProducts(string productIds) {
	}
	
	private static void EMIAPInterfacePurchase(string productId) {
	}
	
	private static void EMIAPInterfaceValidateTransaction(string transactionId) {
	}
	
	private static bool EMIAPInterfaceIsPurchaseInProgress() {
		return false;
	}
	
	private static string EMIAPInterfaceSerializedTransactionById(string transactionId) {
		return null;
	}
	
	private static void EMIAPInterfaceRestoreTransactions() {
	}
	
	private static void EMIAPInterfaceAddInProgressTransaction(EMIAPTransaction transaction) {
	}
	
	private static EMIAPTransaction EMIAPInterfaceTransactionById(string transactionId) {
		return null;
	}
	
	/// <summary>
	/// Returns null if read before any instance's Awake has run.
	/// </summary>
	public static EMIAPInterface mainIAPInterface {
		get {
			return mMainIAPInterface;
		}
	}
	
	void Awake() {
		mMainIAPInterface = this;
	}
	
	// Use this for initialization
	void Start () {
		// Unity runs Start after Awake, so the static instance is already set when setup receives
		// the object's name.
		EMIAPInterfaceSetup (gameObject.name);
	}

	public bool CanMakePayments() {
		return EMIAPInterfaceCanMakePayments();
	}
	
	public void RequestProducts(List<string> productIds) {
		// Ids are joined with single spaces, for example ["gems_small","gems_big"] becomes
		// "gems_small gems_big". An empty list sends an empty string, and a null list throws.
		EMIAPInterfaceRequestProducts(string.Join(" ", productIds.ToArray()));
	}
	
	public void Purchase(EMIAPProduct product) {
		// Only the product identifier crosses the bridge. A null product throws.
		EMIAPInterfacePurchase(product.productIdentifier);
	}
	
	public void ValidatePurchase(string transactionId) {
		EMIAPInterfaceValidateTransaction(transactionId);
	}
	
	public bool IsPurchaseInProgress() {
		return EMIAPInterfaceIsPurchaseInProgress();
	}
	
	public void RestoreTransactions() {
		EMIAPInterfaceRestoreTransactions();
	}
	
	/// <summary>
	/// Any absent key leaves its default, a null string or false. purchased is true only for the
	/// exact string "yes". A present value that is not a string, such as a JSON boolean, makes the
	/// cast throw.
	/// </summary>
	private EMIAPTransaction TransactionFromSerializedDictionary(Dictionary<string, object> dictionary) {
		EMIAPTransaction transaction = new EMIAPTransaction();
		if (dictionary.ContainsKey("transactionIdentifier"))
			transaction.transactionIdentifier = (string)dictionary["transactionIdentifier"];
		if (dictionary.ContainsKey("productIdentifier"))
			transaction.productIdentifier = (string)dictionary["productIdentifier"];
		if (dictionary.ContainsKey("transactionReceipt"))
			transaction.transactionReceipt = (string)dictionary["transactionReceipt"];
		if (dictionary.ContainsKey("purchased"))
			transaction.purchased = ((string)dictionary["purchased"]).Equals ("yes");
		if (dictionary.ContainsKey("userId"))
			transaction.userId = (string)dictionary["userId"];
		return transaction;
	}
	
	public EMIAPTransaction TransactionById(string transactionId) {
		return (EMIAPInterfaceTransactionById(transactionId));
	}	
	
	private void EMIAPInterfaceOnProductRequestFinished(string dataStr) {
		List<EMIAPProduct> products = new List<EMIAPProduct>();
		// The payload must be a JSON array of objects. Each object needs all four keys as strings,
		// or the lookup or cast throws.
		List<object> list = (List<object>) Json.Deserialize(dataStr);
		
		for (int i = 0; i < list.Count; i++) {
			Dictionary<string, object> dictionary = (Dictionary<string, object>)list[i];
			
			EMIAPProduct product = new EMIAPProduct ();
			product.productIdentifier = (string) dictionary["productIdentifier"];
			product.localizedDescription = (string) dictionary["localizedDescription"];
			product.localizedTitle = (string) dictionary["localizedTitle"];
			product.localizedPrice = (string) dictionary["localizedPrice"];
			products.Add (product);
		}
		
		// The event fires even for an empty array, which gives an empty list. Parsing happens
		// whether or not anyone subscribes.
		if (productRequestFinished != null) {
			productRequestFinished (products);
		}
	}
	
	/// <summary>
	/// The payload is ignored, so subscribers learn nothing about the cause.
	/// </summary>
	private void EMIAPInterfaceOnProductRequestFailed(string dataStr) {
		if (productRequestFailed != null) {
			productRequestFailed ();
		}
	}
	
	private void EMIAPInterfaceOnProductPurchased(string dataStr) {
		// Parsing and registration happen only when a subscriber exists. The transaction is added
		// before the event so a handler can already look it up with TransactionById.
		if (productPurchased != null) {
			Dictionary<string, object> dictionary = (Dictionary<string, object>)Json.Deserialize(dataStr);
			EMIAPTransaction transaction = TransactionFromSerializedDictionary(dictionary);
			EMIAPInterfaceAddInProgressTransaction(transaction);
			productPurchased(transaction);
		}
	}
	
	private void EMIAPInterfaceOnProductPurchaseFailed(string dataStr) {
		if (productPurchaseFailed != null) {
			// Failed transactions are parsed for subscribers but never registered as in progress.
			Dictionary<string, object> dictionary = (Dictionary<string, object>)Json.Deserialize(dataStr);
			EMIAPTransaction transaction = TransactionFromSerializedDictionary(dictionary);
			productPurchaseFailed(transaction);
		}
	}
	
	/// <summary>
	/// Follows the same subscriber-gated parse, register and raise order as a purchase. The first
	/// log line appears even when nothing is subscribed.
	/// </summary>
	private void EMIAPInterfaceOnProductRestored(string dataStr) {
		Debug.Log ("Attempting to restore product");
		if (productRestored != null) {
			Debug.Log ("Restoring product");
			Dictionary<string, object> dictionary = (Dictionary<string, object>)Json.Deserialize(dataStr);
			EMIAPTransaction transaction = TransactionFromSerializedDictionary(dictionary);
			EMIAPInterfaceAddInProgressTransaction(transaction);
			productRestored (transaction);
		}
	}
	
}

/// <summary>
/// A plain holder filled from the product-request JSON. localizedPrice stays a display string, not
/// a number.
/// </summary>
public class EMIAPProduct {
	public string localizedDescription { get; set; }
	public string localizedTitle { get; set; }
	public string localizedPrice { get; set; }
	public string productIdentifier { get; set; }
}

[System.Serializable]
public class EMIAPTransaction {
	public string transactionIdentifier { get; set; }
	public string productIdentifier { get; set;	}
	public string transactionReceipt { get; set; }
	public bool purchased { get; set; }
	public string userId { get; set; }
}

/// <summary>
/// An immutable record: all four values are fixed by the constructor and exposed read-only.
/// </summary>
public class EMIAPServerProductInfo {
	private string mName;
	private int	mValue;
	private int	mType;
	private int	mVariant;
	
	public EMIAPServerProductInfo(string name, int value, int type, int variant) {
		mName = name;
		mValue = value;
		mType = type;
		mVariant = variant;
	}
	
	public string name {
		get {
			return mName;
		}
	}
	
	public int value {
		get {
			return mValue;
		}
	}
	
	public int type {
		get {
			return mType;
		}
	}
	
	public int variant {
		get {
			return mVariant;
		}
	}
}
