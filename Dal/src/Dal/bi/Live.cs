/*
 * Runs two background loops for the current user: one requests a sign-in once per day and the
 * other sends a heartbeat request every minute, with each response appended to a dated log file.
 * Start launches both threads, which run until PublicVar.IsExit is set. Each loop acts only while
 * its PublicConfig switch is on and a user name is present. Both loops send requests through
 * HttpGet, which attaches the configured cookies, and write through WriteLog, which takes a lock
 * so the two threads append one at a time.
 */
using Common;
using Mode;
using RestSharp;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Dal.bi
{
	public class Live
	{
		private readonly string heartUrl;

		private readonly string taskUrl;

		private readonly string signUrl;

		private long taskStartTime;

		private long taskEndTime;

		private string awardUserName;

		private string signUserName;

		private readonly object logLock = new object();

		public Live()
		{
			heartUrl = "https://api.live.bilibili.com/rc/v1/Seed/webHeart";
			taskUrl = "https://api.live.bilibili.com/gift/v4/smalltv/getAward?ts={0}&_device=android_c&appkey=YOUR_APP_KEY";
			signUrl = "https://api.live.bilibili.com/sign/doSign?appkey=YOUR_APP_KEY&ts=:Time";
			awardUserName = "";
			signUserName = "";
		}

		public void Start()
		{
			// Both threads are background threads, so they do not keep the process alive on exit.
			Thread signThread = new Thread(SignLoop);
			signThread.IsBackground = true;
			signThread.Start();
			Thread awardThread = new Thread(AwardLoop);
			awardThread.IsBackground = true;
			awardThread.Start();
		}

		private void SignLoop()
		{
			while (!PublicVar.IsExit)
			{
				if (PublicConfig.LiveAutoSign && !string.IsNullOrEmpty(PublicVar.UserInfo.UName))
				{
					// Signs once a day per user name.
					string userAndDay = PublicVar.UserInfo.UName + DateTime.Today.ToString("yyyyMMdd");
					// The key changes when either the user name or today's date changes. It is
					// stored before Sign runs, so each key gets one attempt, whatever the
					// response.
					if (signUserName != userAndDay)
					{
						signUserName = userAndDay;
						Sign();
					}

					Thread.Sleep(60000);
				}
				else
				{
					Thread.Sleep(10000);
				}
			}
		}

		private void AwardLoop()
		{
			while (!PublicVar.IsExit)
			{
				try
				{
					if (!PublicConfig.LiveAutoGetAward || string.IsNullOrEmpty(PublicVar.UserInfo.UName))
					{
						Thread.Sleep(10000);
						continue;
					}

					// The first user name seen, and every later change, calls RefreshTask once
					// before heartbeats continue. Any exception in the loop is swallowed, and the
					// one-minute sleep still runs.
					if (awardUserName != PublicVar.UserInfo.UName)
					{
						awardUserName = PublicVar.UserInfo.UName;
						RefreshTask();
					}

					SendHeart();
				}
				catch
				{
				}

				Thread.Sleep(60000);
			}
		}

		private void WriteLog(string message)
		{
			try
			{
				// The directory is PublicConfig.LogDir plus a fixed suffix. Each day's entries go
				// to a yyyy_MM_dd.LOG file inside it.
				string logDir = PublicConfig.LogDir + "\u554a\u880a\u5361\u7968\u7ea2\u5305.log";
				string logFile = logDir + "/" + DateTime.Now.ToString("yyyy_MM_dd") + ".LOG";
				if (!Directory.Exists(logDir))
				{
					Directory.CreateDirectory(logDir);
				}

				// The sign and award loops log from two threads: one append at a time, or the file
				// is in use and the line is lost.
				lock (logLock)
				{
					File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ": " + message + "\n");
				}
				Debug.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ": " + message);
			}
			catch
			{
			}
		}

		private string HttpGet(string url)
		{
			RestClient client = new RestClient(url);
			client.UserAgent = PublicConfig.HTTP_UserAgent;
			// Both timeouts are 15 seconds, given in milliseconds.
			client.ReadWriteTimeout = 15000;
			client.Timeout = 15000;
			Uri uri = new Uri(url);
			RestRequest request = new RestRequest(Method.GET);
			request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
			request.AddHeader("Origin", uri.Scheme + "://" + uri.Host);
			// Entries without '=' throw on pair[1] and are skipped by the catch; a value keeps any
			// '=' of its own; names containing bili_jct are never sent as cookies.
			foreach (string cookie in PublicConfig.BilibiliCookie.Split(new char[] { ';' }))
			{
				try
				{
					string[] pair = cookie.Split(new char[] { '=' }, 2);
					if (!pair[0].Contains("bili_jct"))
					{
						request.AddCookie(pair[0].Trim(), pair[1].Trim());
					}
				}
				catch
				{
				}
			}

			IRestResponse response = client.Execute(request);
			return response.Content;
		}

		private void Sign()
		{
			string text = HttpGet(signUrl.Replace(":Time", NewC.ConvertDateTimeInt(DateTime.Now).ToString()));
			WriteLog("\u27b9Sings" + text);
		}

		private void SendHeart()
		{
			// The random query value gives each heartbeat a different URL.
			string text = HttpGet(heartUrl + "?" + new Random().NextDouble().ToString());
			WriteLog("\u24d7Gfit" + text);
		}

		private void RefreshTask()
		{
			string text = HttpGet(string.Format(taskUrl, NewC.ConvertDateTimeInt(DateTime.Now)));
			try
			{
				// If the second parse throws, taskStartTime is already updated and taskEndTime
				// keeps its old value. The raw response is logged in every case.
				taskStartTime = Convert.ToInt64(NewC.GetString(text, "\u671c", ",", false, 0));
				taskEndTime = Convert.ToInt64(NewC.GetString(text, "\u865b", ",", false, 0));
			}
			catch
			{
			}

			WriteLog(text);
		}
	}
}
