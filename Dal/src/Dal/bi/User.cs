using Common;
using Mode;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Dal.bi
{
	public class User
	{
		public bool IsLogin = false;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public User()
		{
			bool flag2 = File.Exists(PublicConfig.BilibiliCookieFilePath);
			if (flag2)
			{
				PublicConfig.BilibiliCookie = Aes.Decrypt_AES(File.ReadAllText(PublicConfig.BilibiliCookieFilePath));
				// An empty decrypted cookie counts as logged out.
				this.IsLogin = !string.IsNullOrEmpty(PublicConfig.BilibiliCookie);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public BiliUserInfo GetUserInfo(string cookie = "")
		{
			int num = 0;
			while (true)
			{
				try
				{
					// An empty argument falls back to the cookie loaded by the constructor.
					bool flag = cookie == "";
					if (flag)
					{
						cookie = PublicConfig.BilibiliCookie;
					}
					string json = NewC.GET_HTTP("cDuEU6v4onuqTpYmpMK42rpsJsfBjiIjtzLbmbuTssK", cookie, false);
					Dictionary<string, object> dictionary = JsonToDictionary.JsonToObject<Dictionary<string, object>>(json);
					string text2 = NewC.GET_HTTP(PublicConfig.HttpProt + "IvvMLrb1LX210tlxSkNoI7QYmrrcG03Rv2P6YTslTox", cookie, false);
					Dictionary<string, object> dictionary3 = JsonToDictionary.JsonToObject<Dictionary<string, object>>(text2);
					BiliUserInfo result = new BiliUserInfo();
					Dictionary<string, object> dictionary4 = dictionary3["data"] as Dictionary<string, object>;
					// Login is decided only by isLogin in the second response. The first response
					// is used for money and membership, and only when its data is present.
					bool flag4 = dictionary4 != null && (bool)dictionary4["isLogin"];
					if (flag4)
					{
						Dictionary<string, object> dictionary2 = dictionary["data"] as Dictionary<string, object>;
						Dictionary<string, object> dictionary5 = dictionary4["level_info"] as Dictionary<string, object>;
						bool flag5 = dictionary5 != null;
						if (flag5)
						{
							int nextExp;
							int.TryParse(dictionary5["MUf9xvYrLhUY8"].ToString(), out nextExp);
							bool flag6 = dictionary2 != null;
							if (flag6)
							{
								// If level_info or the first response's data is missing, the user
								// still counts as logged in but an empty BiliUserInfo is returned.
								result = new BiliUserInfo
								{
									Mid = Convert.ToInt32(dictionary4["mid"]),
									UName = dictionary4["uname"].ToString(),
									Face = dictionary4["face"].ToString(),
									Scores = Convert.ToInt32(dictionary4["gqXflmilHmNdTQtqFd8FSVfdlDsf"]),
									Coins = -1,
									BCoins = Convert.ToInt32(dictionary2["money"]),
									Sign = "",
									Level_Info_Next_EXP = nextExp,
									Level_Info_Current_Level = Convert.ToInt32(dictionary5["current_level"]),
									Level_Info_Current_Min = Convert.ToInt32(dictionary5["current_min"]),
									Level_Info_Current_EXP = Convert.ToInt32(dictionary5["current_exp"]),
									VipType = Convert.ToInt32(dictionary2["vipType"]),
									VipStatus = Convert.ToInt32(dictionary2["vipStatus"]),
									UserStatus = dictionary2["userStatus"].ToString()
								};
							}
						}
						Common.PublicConfig.BilibiliIsLogin = true;
						this.IsLogin = true;
						return result;
					}
					// Each pass that finds no login adds one to num, so five passes are made
					// before giving up: the compare sees 0, 1, 2 and 3, then 4 exceeds 3. There is
					// no delay between passes.
					bool flag7 = num++ > 3;
					if (flag7)
					{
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
