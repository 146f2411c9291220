/*
 * Carries the server's authentication reply and derives two read-only values from it: the user id,
 * cut from the auth cookie, and whether the session counts as logged in, judged from the inherited
 * Success flag, email verification and cookie expiry.
 */
using System;
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor.Models.Entities
{
	public class AuthResponse : BaseServerResponse
	{
		private bool _IsPseudo;

		public AuthResponse()
		{
		}

		private string _Email;

		public string Email
		{
			get { return _Email; }
			set { SetField(ref _Email, value); }
		}

		private DateTime? _ServerTime;

		[JsonProperty(PropertyName = "ServerTime")]
		public DateTime? ServerTime
		{
			get { return _ServerTime; }
			set { SetField(ref _ServerTime, value); }
		}

		private bool? _EmailVerified;

		[JsonProperty(PropertyName = "EmailVerified")]
		public bool? EmailVerified
		{
			get { return _EmailVerified; }
			set { SetField(ref _EmailVerified, value); }
		}

		private string _AuthCookie;

		[JsonProperty(PropertyName = "AuthCookie")]
		public string AuthCookie
		{
			get { return _AuthCookie; }
			set { SetField(ref _AuthCookie, value); }
		}

		private DateTime? _AuthExpiry;

		[JsonProperty(PropertyName = "AuthExpiry")]
		public DateTime? AuthExpiry
		{
			get { return _AuthExpiry; }
			set { SetField(ref _AuthExpiry, value); }
		}

		/// <summary>
		/// Gets the Strongly typed user identifier from the current auth cookie.
		/// Returns null if no auth is present.
		/// </summary>
		/// <value>The user identifier from cookie.</value>
		public string UserId
		{
			get
			{
				if (!string.IsNullOrEmpty(AuthCookie))
				{
					// Everything before the first '-' is the id: "abc-123" gives "abc", and a
					// cookie with no dash is returned whole.
					var c = AuthCookie.Split('-');
					if (c.Length > 0)
					{
						return c[0];
					}
				}
				return null;
			}

		}

		/// <summary>
		/// Recomputed on every read, so it can turn false as time passes with no setter called; a
		/// null EmailVerified or AuthExpiry yields false.
		/// </summary>
		public bool IsLoggedIn
		{
			get
			{
				if (Success)
				{
					if (EmailVerified.HasValue && EmailVerified.Value)
					{
						if (AuthExpiry.HasValue)
						{
							// Both sides are turned into UTC ticks so local and UTC DateTime
							// values compare on one scale; an expiry of 10:00 UTC read at 09:59
							// UTC gives true, read at 10:00 gives false.
							var serverUtc = AuthExpiry.Value.ToUniversalTime().Ticks;
							var nowUtc = DateTime.Now.ToUniversalTime().Ticks;
							return serverUtc > nowUtc;
						}
					}
				}
				return false;
			}
		}

		[JsonProperty(PropertyName = "Pseudo")]
		public bool IsPseudo
		{
			get
			{
				return _IsPseudo;
			}
			set
			{
				SetField(ref _IsPseudo, value);
			}
		}
	}

}
