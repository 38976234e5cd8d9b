/*
 * Fetches an MP3 record from a remote HTTP service with a signed query, and posts click statistics
 * on background threads. GetMp3Url maps the JSON reply onto ReturnData and returns an empty result
 * with Code 0 on any exception. AnalysisClick passes the ids to SendClick, which skips keys
 * already held in the shared PublicConfig.analysisClickList.
 */
using System;
using System.Collections.Generic;
using Common;
using Mode;
namespace DataAccess
{
	public static class Mp3Service
	{
		public static ReturnData GetMp3Url(int Cid)
		{
			try
			{
				long timestamp= NewC.ConvertDateTimeInt(System.DateTime.Now);
				// The signed string includes sk, which is not itself sent in the query.
				string sign=NewC.GetMd5(string.Format("appID={0}&MP3_ID={1}&timestamp={2}&sk={3}", PublicConfig.AppID, Cid, timestamp, PublicConfig.SK),false);
				string json = NewC.GET_HTTP(string.Format("{0}mp3.service.example" + "/lhb.aspx?appID={1}&timestamp={3}&sign={4}&MP3_ID={2}", new object[] { PublicConfig.HttpProt, PublicConfig.AppID, Cid, timestamp, sign}),"", false);
				Dictionary<string, object> dictionary = JsonToDictionary.JsonToObject<Dictionary<string, object>>(json);
				ReturnData result = new ReturnData();
				// A missing key or non-numeric Code throws and falls into the catch.
				result.Code = Convert.ToInt32(dictionary["Code"]);
				result.Msg = dictionary["Msg"].ToString();
				result.Data = dictionary["Data"].ToString();
				return result;
			}
			catch
			{
				ReturnData result = new ReturnData();
				result.Code = 0;
				result.Msg = string.Empty;
				result.Data = string.Empty;
				return result;
			}
		}

		//数据统计
		public static void AnalysisClick(int CID, int Type = 0)
		{
			new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(SendClick)).Start(new object[]
			{
				CID,
				Type
			});
		}
		private static void SendClick(object o)
		{
			// The array is ordered [CID, Type] as built in AnalysisClick.
			int type = (int)((object[])o)[1];
			int cid = (int)((object[])o)[0];
			// For example, CID 12 with Type 0 gives "12_0", so that pair is posted only once while
			// it stays in the list.
			string key = string.Format("{0}_{1}", cid, type);
			if (PublicConfig.analysisClickList.Contains(key))
			{
				return;
			}
			PublicConfig.analysisClickList.Add(key);
			NewC.POST_HTTP(PublicConfig.HttpProt + "stats.service.example/app/api", string.Format("Tip=IP&IP={0}&CID={1}", cid, type), "", false);
		}
	}
}
