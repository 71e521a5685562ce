/*
 * Exposes purchasing to the game as a static facade over one IBFPurchaseProvider, which Initialize
 * always creates as the Google Play provider. Provider events are re-raised through the static
 * events, keeping the provider as sender. Calls are forwarded only after checking that a provider
 * exists. Most calls throw InvalidOperationException before Initialize; instead, Pause and Resume
 * do nothing, GetProduct returns null and CanStartPaymentTransaction returns false.
 */
using System;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.Config;
using UnityEngine;

namespace EVVONEX.Purchase
{
	public class BFPurchase {

		private static BuildConfig _config;
		private static Dictionary<string, object> _configDictionary;

		private static IBFPurchaseProvider _provider;
		private static ILogger _logger;
		private static int _logChannel;

		public static event BFPurchaseInitializeEventHandler InitializeSucceeded;
		public static event BFPurchaseInitializeEventHandler InitializeFailed;
		public static event BFPaymentTransactionEventHandler PaymentTransactionSucceeded;
		public static event BFPaymentTransactionEventHandler PaymentTransactionFailed;
		public static event BFProductsRequestEventHandler ProductsRequestCompleted;
		public static event BFPaymentTransactionEventHandler FoundOutstandingPurchase;

		/// <summary>
		/// Keeps both the raw dictionary and a BuildConfig built from it; the provider receives the
		/// raw dictionary.
		/// </summary>
		public static void Initialize(Dictionary<string,object> config, ILogger logger, int logChannel, string[] productIds)
		{
			_configDictionary = config;
			_config = new EVVONEX.Config.BuildConfig(config);

			_logger = logger;
			_logChannel = logChannel;

			InitializeProvider(new BFGooglePlayPurchaseProvider(), productIds);
		}

		/// <summary>
		/// Handlers are attached before the provider's Initialize runs, so every event the provider
		/// raises from then on reaches the static events.
		/// </summary>
		private static void InitializeProvider(IBFPurchaseProvider provider, string[] productIds)
		{
			if (provider == null)
			{
				throw new ArgumentException("provider is null");
			}

			_provider = provider;
			_provider.InitializeSucceeded += OnInitializeSucceeded;
			_provider.InitializeFailed += OnInitializeFailed;
			_provider.PaymentTransactionSucceeded += OnProviderPaymentTransactionSucceeded;
			_provider.PaymentTransactionFailed += OnProviderPaymentTransactionFailed;
			_provider.ProductsRequestCompleted += OnProductsRequestCompleted;
			_provider.FoundOutstandingPurchase += OnFoundOutstandingPurchase;

			_provider.Initialize(_configDictionary, _logger, _logChannel, productIds);
		}

		/// <summary>
		/// Does nothing before Initialize instead of throwing; Resume behaves the same way.
		/// </summary>
		public static void Pause()
		{
			if (_provider != null)
				_provider.Pause();
		}

		public static void Resume()
		{
			if (_provider != null)
				_provider.Resume();
		}

		/// <summary>
		/// Detaches from the provider and sets the assigned static events to null. _provider keeps
		/// its reference, so the guarded methods below still forward to the cleaned-up provider
		/// afterwards.
		/// </summary>
		public static void Cleanup()
		{
			if (_provider != null)
			{
				_provider.Cleanup ();

				_provider.InitializeSucceeded -= OnInitializeSucceeded;
				_provider.InitializeFailed -= OnInitializeFailed;
				_provider.PaymentTransactionSucceeded -= OnProviderPaymentTransactionSucceeded;
				_provider.PaymentTransactionFailed -= OnProviderPaymentTransactionFailed;
				_provider.ProductsRequestCompleted -= OnProductsRequestCompleted;
				_provider.FoundOutstandingPurchase -= OnFoundOutstandingPurchase;
			}

			InitializeSucceeded = null;
			InitializeFailed = null;
			PaymentTransactionSucceeded = null;
			PaymentTransactionFailed = null;
			ProductsRequestCompleted = null;
		}

		public static void RequestProducts(string[] productIds)
		{
			if (_provider == null)
			{
				throw new InvalidOperationException("BFPurchase.Initialize must be called with a provider before calling BFPurchase.RequestProducts");
			}

			_provider.RequestProducts(productIds);
		}

		public static void AddUpdateProduct(string productID, BFProduct product)
		{
			if (_provider == null)
			{
				throw new InvalidOperationException("BFPurchase.Initialize must be called with a provider before calling BFPurchase.AddUpdateProduct");
			}

			_provider.AddUpdateProduct(productID, product);
		}

		/// <summary>
		/// Returns null both before Initialize and when the provider has no such product, so
		/// callers cannot tell the two cases apart by the result.
		/// </summary>
		public static BFProduct GetProduct(string productId)
		{
			if (_provider == null)
			{
				return null;
			}

			return _provider.GetProduct(productId);
		}

		/// <summary>
		/// Returns false before Initialize instead of throwing.
		/// </summary>
		public static bool CanStartPaymentTransaction(string productId)
		{
			if (_provider == null)
			{
				return false;
			}

			return _provider.CanStartPaymentTransaction(productId);
		}

		/// <summary>
		/// Passes payload to the provider unchanged. The Google Play provider requires a JSON
		/// object with a pid, which becomes the transaction id reported back.
		/// </summary>
		public static void StartPaymentTransaction(string productId, string payload)
		{
			if (_provider == null)
			{
				throw new InvalidOperationException("BFPurchase.Initialize must be called with a provider before calling BFPurchase.StartPurchase");
			}

			_provider.StartPaymentTransaction(productId, payload);
		}

		/// <summary>
		/// Null is passed through unchanged; the Google Play provider then consumes the most recent
		/// purchase token it saw.
		/// </summary>
		public static void CompletePaymentTransaction(BFPaymentTransaction transaction)
		{
			if (_provider == null)
			{
				throw new InvalidOperationException("BFPurchase.Initialize must be called with a provider before calling BFPurchase.CompletePurchase");
			}

			_provider.CompletePaymentTransaction(transaction);
		}

		public static void GetOutstandingPurchases()
		{
			if (_provider == null)
			{
				throw new InvalidOperationException("BFPurchase.Initialize must be called with a provider before calling BFPurchase.GetOutstandingPurchases");
			}

			_provider.GetOutstandingPurchases();
		}

		public static void CompleteAllPaymentTransactions ()
		{
			if (_provider == null)
			{
				throw new InvalidOperationException("BFPurchase.Initialize must be called with a provider before calling BFPurchase.CompleteAllPaymentTransactions");
			}

			_provider.CompleteAllPaymentTransactions ();
		}

		/// <summary>
		/// Each handler checks for subscribers, because raising an event with none would throw
		/// NullReferenceException.
		/// </summary>
		private static void OnInitializeSucceeded(object sender, BFPurchaseInitializeEventArgs e)
		{
			if (InitializeSucceeded != null)
				InitializeSucceeded(sender, e);
		}
		
		private static void OnInitializeFailed(object sender, BFPurchaseInitializeEventArgs e)
		{
			if (InitializeFailed != null)
				InitializeFailed(sender, e);
		}

		private static void OnProviderPaymentTransactionSucceeded(object sender, BFPaymentTransactionEventArgs e)
		{
			if (PaymentTransactionSucceeded != null)
				PaymentTransactionSucceeded(sender, e);
		}

		private static void OnProviderPaymentTransactionFailed(object sender, BFPaymentTransactionEventArgs e)
		{
			if (PaymentTransactionFailed != null)
				PaymentTransactionFailed(sender, e);
		}

		private static void OnProductsRequestCompleted(object sender, BFProductsRequestEventArgs e)
		{
			if (ProductsRequestCompleted != null)
				ProductsRequestCompleted(sender, e);
		}

		private static void OnFoundOutstandingPurchase(object sender, BFPaymentTransactionEventArgs e)
		{
			if (FoundOutstandingPurchase != null)
				FoundOutstandingPurchase(sender, e);
		}

	}
}
