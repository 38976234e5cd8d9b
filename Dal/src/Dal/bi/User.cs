/*
 * Reads a stored cookie at construction, decrypts it with AES, and makes it the shared
 * PublicConfig.BilibiliCookie. GetUserInfo then sends two HTTP GETs with that cookie and parses
 * the JSON replies into dictionaries. When the user reply reports a login, it builds a
 * BiliUserInfo from the account and user data. Each return sets both this instance's IsLogin and
 * PublicConfig.BilibiliIsLogin, so the last call decides both.
 */
using Common;
using Mode;
using System;
using System.IO;
using System.Collections.Generic;

namespace Dal.bi
{
	public class User
	{
		/// <summary>
		/// Stays false when the cookie file is absent or decrypts to empty text.
		/// </summary>
		public bool IsLogin = false;

		public User()
		{
			if (File.Exists(PublicConfig.BilibiliCookieFilePath))
			{
				// Overwrites the shared cookie, so every later GetUserInfo call made without an
				// argument uses it.
				PublicConfig.BilibiliCookie = Aes.Decrypt_AES(File.ReadAllText(PublicConfig.BilibiliCookieFilePath));
				this.IsLogin = !string.IsNullOrEmpty(PublicConfig.BilibiliCookie);
			}
		}

		public BiliUserInfo GetUserInfo(string cookie = "")
		{
			int tries = 0;
			while (true)
			{
				try
				{
					// An empty argument is replaced once, so every retry pass sends the same
					// cookie.
					if (cookie == "")
					{
						cookie = PublicConfig.BilibiliCookie;
					}
					string accountJson = NewC.GET_HTTP("cDuEU6v4onuqTpYmpMK42rpsJsfBjiIjtzLbmbuTssK", cookie, false);
					Dictionary<string, object> account = JsonToDictionary.JsonToObject<Dictionary<string, object>>(accountJson);
					string userJson = NewC.GET_HTTP(PublicConfig.HttpProt + "IvvMLrb1LX210tlxSkNoI7QYmrrcG03Rv2P6YTslTox", cookie, false);
					Dictionary<string, object> user = JsonToDictionary.JsonToObject<Dictionary<string, object>>(userJson);
					BiliUserInfo result = new BiliUserInfo();
					Dictionary<string, object> userData = user["data"] as Dictionary<string, object>;
					// The cast throws if isLogin is missing or not a boolean, which sends control
					// to the catch.
					if (userData != null && (bool)userData["isLogin"])
					{
						Dictionary<string, object> accountData = account["data"] as Dictionary<string, object>;
						Dictionary<string, object> levelInfo = userData["level_info"] as Dictionary<string, object>;
						if (levelInfo != null)
						{
							int nextExp;
							// An unparsable value leaves nextExp at 0 instead of failing the call.
							int.TryParse(levelInfo["MUf9xvYrLhUY8"].ToString(), out nextExp);
							// If level_info or account data is null, the empty BiliUserInfo from
							// above is returned but still counted as logged in.
							if (accountData != null)
							{
								result = new BiliUserInfo
								{
									Mid = Convert.ToInt32(userData["mid"]),
									UName = userData["uname"].ToString(),
									Face = userData["face"].ToString(),
									Scores = Convert.ToInt32(userData["gqXflmilHmNdTQtqFd8FSVfdlDsf"]),
									Coins = -1,
									BCoins = Convert.ToInt32(accountData["money"]),
									Sign = "",
									Level_Info_Next_EXP = nextExp,
									Level_Info_Current_Level = Convert.ToInt32(levelInfo["current_level"]),
									Level_Info_Current_Min = Convert.ToInt32(levelInfo["current_min"]),
									Level_Info_Current_EXP = Convert.ToInt32(levelInfo["current_exp"]),
									VipType = Convert.ToInt32(accountData["vipType"]),
									VipStatus = Convert.ToInt32(accountData["vipStatus"]),
									UserStatus = accountData["userStatus"].ToString()
								};
							}
						}
						Common.PublicConfig.BilibiliIsLogin = true;
						this.IsLogin = true;
						return result;
					}
					// Each pass that finds no login adds one to tries, so five passes are made
					// before giving up: the compare sees 0, 1, 2 and 3, then 4 exceeds 3. There is
					// no delay between passes.
					if (tries++ > 3)
					{
						// The logged-out result has only UName set, and every other field keeps
						// its default.
						Common.PublicConfig.BilibiliIsLogin = false;
						this.IsLogin = false;
						return new BiliUserInfo
						{
							UName = "xIp3o84EAmD8bOwXvWaNxIp3o8"
						};
					}
				}
				catch (Exception)
				{
					// Any exception, such as a missing key or a failed request, ends the loop at
					// once without retrying, logged out.
					Common.PublicConfig.BilibiliIsLogin = false;
					this.IsLogin = false;
					return new BiliUserInfo
					{
						UName = "xIp3o84EAmD8bOwXvWaNxIp3o8"
					};
				}
			}
		}
	}
}
