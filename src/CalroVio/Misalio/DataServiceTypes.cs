/*
 * Request and response shapes for a promo-code check, an order submission and a
 * minimum-order-total query, plus OAuth sign-in and push-registration requests, all marked for
 * AKJson serialization. Each response wraps a Result holding status, text and a typed payload. The
 * types carry no logic. The one exception is MisalioServiceException, which pairs an ISBN with a
 * message.
 */
using System;
using System.Collections.Generic;
using AKJson;

namespace Misalio
{
	//
	// CheckPromo
	//
	
	[Serializable(SerializableModes.AllFields)]
	public class CheckPromoRequest
	{
		[Serializable(SerializableModes.AllFields)] public String code;
		[Serializable(SerializableModes.AllFields)] public String userId;
		[Serializable(SerializableModes.AllFields)] public Double orderTotal;
		[Serializable(SerializableModes.AllFields)] public Int32 orderTotalCount;
	}

	[Serializable(SerializableModes.AllFields)]
	public class CheckPromoResponse
	{
		[Serializable(SerializableModes.AllFields)]
		public class Result
		{
			/// <summary>
			/// Payload is a nested reference type, so it stays null unless the serializer fills it.
			/// </summary>
			[Serializable(SerializableModes.AllFields)]
			public class Payload
			{
				[Serializable(SerializableModes.AllFields)] public String bonusId;
				[Serializable(SerializableModes.AllFields)] public Double bonusAmount;
			}

			[Serializable(SerializableModes.AllFields)] public String status;
			[Serializable(SerializableModes.AllFields)] public String text;
			[Serializable(SerializableModes.AllFields)] public Payload payload;
		}

		[Serializable(SerializableModes.AllFields)] public Result result;
	}


	//
	// Submit
	//

	[Serializable(SerializableModes.AllFields)]
	public class SubmitRequest
	{
		/// <summary>
		/// Product's members are auto-properties rather than public fields, so this type uses the
		/// AllProperties mode while its neighbours use AllFields.
		/// </summary>
		[Serializable(SerializableModes.AllProperties)]
		public class Product
		{
			public String isbn13 { get; set; }
			public Int32 qty { get; set; }
			public Int32 level { get; set; }
			public String condition { get; set; }
			public String edition { get; set; }
		}
		
		[Serializable(SerializableModes.AllFields)] public String userId;
		[Serializable(SerializableModes.AllFields)] public String token;
		[Serializable(SerializableModes.AllFields)] public String payType;
		[Serializable(SerializableModes.AllFields)] public String paypalEmail;
		[Serializable(SerializableModes.AllFields)] public String bonusId;
		/// <summary>
		/// products is a reference-typed list and stays null unless it is assigned.
		/// </summary>
		[Serializable(SerializableModes.AllFields)] public List<Product> products;
	}

	[Serializable(SerializableModes.AllFields)]
	public class SubmitResponse
	{
		[Serializable(SerializableModes.AllFields)]
		public class Result
		{
			[Serializable(SerializableModes.AllFields)]
			public class Payload
			{
				[Serializable(SerializableModes.AllFields)] public String orderId;
				[Serializable(SerializableModes.AllFields)] public String shipBy;
			}
			
			[Serializable(SerializableModes.AllFields)] public String status;
			[Serializable(SerializableModes.AllFields)] public String text;
			[Serializable(SerializableModes.AllFields)] public Payload payload;
		}

		[Serializable(SerializableModes.AllFields)] public Result result;
	}
	
	
	//
	// MinTotal
	//

	[Serializable(SerializableModes.AllFields)]
	public class MinTotalResponse
	{
		[Serializable(SerializableModes.AllFields)]
		public class Result
		{
			[Serializable(SerializableModes.AllFields)]
			public class Payload
			{
				[Serializable(SerializableModes.AllFields)] public double minOrderTotal;
			}
			
			[Serializable(SerializableModes.AllFields)] public String status;
			[Serializable(SerializableModes.AllFields)] public String text;
			[Serializable(SerializableModes.AllFields)] public Payload payload;
		}

		[Serializable(SerializableModes.AllFields)] public Result result;
	}

	
	/// <summary>
	/// Carries the ISBN an error relates to beside the message, and is not marked for serialization
	/// like the data types above.
	/// </summary>
	internal class MisalioServiceException : Exception
	{
		public String ISBN { get; private set; }

		/// <summary>
		/// Replace is case-sensitive, so only the exact spelling "Isbn" becomes "ISBN", while
		/// "isbn" is left as is. A null message throws NullReferenceException before the base
		/// constructor runs.
		/// </summary>
		public MisalioServiceException(String isbn, String message) : base(message.Replace("Isbn", "ISBN"))
		{
			ISBN = isbn;
		}
	}

	/// <summary>
	/// Uses AllProperties because every member is an auto-property.
	/// </summary>
	[Serializable(SerializableModes.AllProperties)]
	public class AuthorizeOAuthRequest
	{
		public String email { get; set; }
		public String secret { get; set; }
		public String socialId { get; set; }
		public String provider { get; set; }
		
		public String apple_token { get; set; }
		public String facebook_token { get; set; }
		public String family_name { get; set; }
		public String given_name { get; set; }
	}

	[Serializable(SerializableModes.AllProperties)]
	public class AddPushIdRequest
	{
		public String userId { get; set; }
		public String token { get; set; }
		public String deviceId { get; set; }
		public Int32 type { get; set; }
	}
}
