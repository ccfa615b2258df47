/*
 * Helpers that Base64-encode text from its UTF-8 bytes, turn an account-info API response into a
 * valid-or-not answer for the user, and read an enum value's EnumMember name; they share no state.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Runtime.Serialization;

namespace PlayerAccountAuthorizationSDK
{
	public static class Extensions
	{
		public static string ToBase64String(this string plainText)
		{
			var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
			return Convert.ToBase64String(plainTextBytes);
		}

		/// <summary>
		/// A successful response counts as valid only when its banned-user list is empty;
		/// validation errors mean not valid, and any other error throws.
		/// </summary>
		public static bool IsUserValid(this ApiResponse<GetAccountInfoResult> result)
		{
			if (result == null)
			{
				throw new ArgumentNullException(nameof(result));
			}

			if (result.Success)
				return !result.Data.BannedUserInfo.Any();

			if (result.ErrorId == ErrorId.ValidationError || result.ErrorId == ErrorId.FormValidationError)
				return false;

			throw new Exception($"Unsupported error: {result.ErrorId}");
		}

		public static string EnumMemberToString(this Enum enumValue)
		{
			var type = enumValue.GetType();
			var enumField = type.GetField(enumValue.ToString());
			var enumMemberAttributes =
				(EnumMemberAttribute[])enumField.GetCustomAttributes(typeof(EnumMemberAttribute), false);
			// Without an EnumMember attribute, the plain member name is returned.
			return enumMemberAttributes.Length > 0
				? enumMemberAttributes[0].Value
				: enumValue.ToString();
		}
	}
}
