/*
 * Describes one store product. It is built empty, from parsed JSON by key, or from four strings.
 */
using MiniJSON;

namespace EVVONEX.Purchase
{
	public class BFProduct
	{
		public string productId;
		public string description;
		public string price;
		public string title;
		public string currencyCode;
		public double priceAmount;
		
		public BFProduct(){}
		
		public BFProduct( object data )
		{
			productId			= Json.GetValue<string>(data, "productId", null);
			description			= Json.GetValue<string>(data, "description", null);
			price				= Json.GetValue<string>(data, "price", null);
			title				= Json.GetValue<string>(data, "title", null);
			priceAmount			= Json.GetValue<double>(data, "priceAmount", 0);
			currencyCode		=  Json.GetValue<string>(data, "currencyCode", null);
		}
		
		/// <summary>
		/// currencyCode stays null and priceAmount stays 0 here.
		/// </summary>
		public BFProduct( string productId_, string description_, string price_, string title_)
		{
			productId	= productId_;
			description = description_;
			price		= price_;
			title		= title_;
		}
		
		public override string ToString()
		{
			// Omits currencyCode and priceAmount; null fields print as empty text.
			return "productId: " + productId + " title: " + title + " description: " + description + " price: " + price;
		}
		
	}
}
