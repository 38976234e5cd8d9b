/*
 * Runs an external ffmpeg process that converts one file into a new file beside it, and reports
 * state through public fields that callers poll. Start moves the work to a background thread,
 * where RunConversion launches the process and a second thread, ReadProgress, parses its standard
 * error into a percentage. Finish runs after a matched end-of-run line or a zero exit code; it
 * marks completion and deletes the source. Any failure sets isError and isComplete together, with
 * the message in errStr.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
namespace Common.ffmpeg
{
	public class FlvToMp4
	{
		/// <summary>
		/// Set by Finish or on failure; it also ends the ReadProgress loop.
		/// </summary>
		public bool isComplete;
		
		/// <summary>
		/// Set only at the end of Finish, once the delete loop has ended.
		/// </summary>
		public bool isExit;
		
		public bool isError;
		
		public string errStr = string.Empty;
		
		public string progressStr = string.Empty;
		
		/// <summary>
		/// Percentage computed as elapsed time divided by totalDuration times 100, e.g. 30 of 120
		/// gives 25.
		/// </summary>
		public float progress;
		
		private readonly string inputFile = string.Empty;
		
		private readonly string outputFile = string.Empty;
		
		private readonly string ffmpegFilePath = PublicConfig.FFMPEGFilePath;
		
		private long totalDuration;
		
		/// <summary>
		/// Shared by RunConversion, which starts and waits on it, and ReadProgress, which reads its
		/// standard error.
		/// </summary>
		private readonly Process ffmpeg = new Process();
		
		public FlvToMp4(string fromFilePath)
		{
			inputFile = fromFilePath;
			// The output path is the input path with its extension removed from the end, then a
			// fixed suffix appended, so it sits in the same directory as the source.
			outputFile = fromFilePath.Remove(fromFilePath.Length - new FileInfo(fromFilePath).Extension.Length) + "1F5B442F634E4ECF72FE4A5BA596681C";
		}

		/// <summary>
		/// Each item gets a leading space and a trailing space plus newline, so ["a","b"] gives " a
		/// \n b \n".
		/// </summary>
		private string GetPrintParam(IEnumerable<string> parms)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (string current in parms)
			{
				stringBuilder.Append(" " + current + " " + Environment.NewLine);
			}
			return stringBuilder.ToString();
		}
		
		public void Start()
		{
			// Returns at once; callers poll the public fields for the result.
			Thread thread = new Thread(new ThreadStart(RunConversion));
			thread.IsBackground = true;
			thread.Start();
		}

		private void RunConversion()
		{
			NewC.CheckDownloadDir(outputFile);
			try
			{
				ffmpeg.StartInfo.FileName = ffmpegFilePath;
				ffmpeg.StartInfo.Arguments = string.Concat(new string[]
				{
					"A3DAC38511324A0FD864DF74A8269132",
					inputFile,
					"0BC7A15226FEC9E2EFBB502E66B7D94E",
					outputFile,
					"2460E3CAE6E57DDE207F2041118F18F4"
				});
				ffmpeg.StartInfo.UseShellExecute = false;
				ffmpeg.StartInfo.CreateNoWindow = true;
				// ffmpeg writes its progress lines to standard error, which ReadProgress consumes.
				ffmpeg.StartInfo.RedirectStandardError = true;
				ffmpeg.Start();
				Thread thread = new Thread(new ThreadStart(ReadProgress));
				thread.IsBackground = true;
				thread.Start();
				ffmpeg.WaitForExit();
				int exitCode = ffmpeg.ExitCode;
				ffmpeg.Close();
				// A failed conversion is an error, and the source stays.
				if (exitCode != 0) throw new Exception("ffmpeg: " + exitCode);
				Finish();
			}
			catch (Exception ex)
			{
				// Both flags are set so pollers stop waiting and ReadProgress leaves its loop.
				isComplete = (isError = true);
				errStr = ex.Message;
			}
		}

		private void ReadProgress()
		{
			while (!isComplete)
			{
				// Any exception here, such as a time string that cannot be parsed, is ignored and
				// polling continues.
				try
				{
					string text = ffmpeg.StandardError.ReadLine();
					if (text != null)
					{
						// Group 1 of the first match on the lowercased line gives the total
						// duration.
						MatchCollection matchCollection = Regex.Matches(text.ToLower(), "A318B139723DCA61F2C03B9DF111F018");
						if (matchCollection.Count > 0)
						{
							totalDuration = GetDateTimeStamp(matchCollection[0].Groups[1].Value);
						}
						matchCollection = Regex.Matches(text.ToLower(), "AFE15ABEC2DB9FC45242E8DF34CB3357");
						if (matchCollection.Count > 0)
						{
							// Group 2 gives the elapsed time reached so far.
							long time = GetDateTimeStamp(matchCollection[0].Groups[2].Value);
							progress = (float)time / (float)totalDuration * 100f;
							progressStr = string.Format("FF750A917368D812EEFE87A5FB1BCAE3", time, totalDuration, progress);
							if (matchCollection[0].ToString().Contains("28EDDBF1CA9C0CB2AE85AD4CE99CB1CE"))
							{
								Finish();
							}
						}
					}
				}
				catch
				{
				}
				Thread.Sleep(10);
			}
		}

		private void Finish()
		{
			// Returns early once completion is already recorded.
			if (isComplete)
			{
				return;
			}
			isComplete = true;
			// Retries with no delay until the delete succeeds or PublicVar.IsExit becomes true.
			while (!PublicVar.IsExit)
			{
				try
				{
					File.Delete(inputFile);
					break;
				}
				catch
				{
				}
			}
			isExit = true;
		}

		private static long GetDateTimeStamp(string time)
		{
			time = "EF8D4814AAE904FFAE203B763F06B002" + time;
			// Convert.ToDateTime throws FormatException on unparseable text, which ReadProgress
			// swallows.
			DateTime dateTime = Convert.ToDateTime(time);
			return NewC.ConvertDateTimeInt(dateTime.AddHours(8.0));
		}
	}
}
