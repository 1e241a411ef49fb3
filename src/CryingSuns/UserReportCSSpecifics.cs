/*
 * Prepares a user report before it is sent. AdaptUserReport prefixes the summary and replaces the
 * attachments with player data, the log history, the save and run state when their files exist,
 * and backup state files. It adds version, language, mode and debug-shortcut values, trims the
 * screenshots and requests a new one. It then sets ReportInProgress and raises OnBugReportOpened.
 * BugReportClosed clears the flag and raises OnBugReportClosed, so the flag stays true from
 * AdaptUserReport until BugReportClosed runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CryingSuns.Analytics;
using CryingSuns.Fight;
using CryingSuns.Log;
using CryingSuns.Tools;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns
{
	public class UserReportCSSpecifics : UserReportingScript
	{
		/// <summary>
		/// Side length in pixels requested for new screenshots, and the upper bound for keeping
		/// existing ones.
		/// </summary>
		private const int SCREENSHOTS_SIZE = 1920;

		public static event UnityAction OnBugReportOpened;

		public static event UnityAction OnBugReportClosed;

		public static bool ReportInProgress
		{
			get;
			private set;
		}

		public static void AdaptUserReport(UserReport _userReport, UnityAction _callback = null)
		{
			_userReport.Summary = "[rc]" + _userReport.Summary;
			Dictionary<string, object> playerData = new Dictionary<string, object>();
			AnalyticsHelper.AddFullPlayerData(playerData);
			// Existing attachments are dropped, so only those added below are sent.
			_userReport.Attachments.Clear();
			_userReport.Attachments.Add(new UserReportAttachment("PlayerData.txt", "PlayerData.txt", "text/plain", 
				Encoding.UTF8.GetBytes(playerData.EToReadableString())));
			_userReport.Attachments.Add(new UserReportAttachment("Console.txt", "Console.txt", "text/plain", Encoding.UTF8.GetBytes(LogSpy.LogHistoryToString())));
			if (GameState.SaveStateFileExists)
			{
				byte[] saveStateBytes = Encoding.UTF8.GetBytes(GameState.GetUnobfuscatedSaveState());
				_userReport.Attachments.Add(new UserReportAttachment("saved_data", "saved_data", "application/json", saveStateBytes));
			}
			if (GameState.RunStateFileExists)
			{
				byte[] runStateBytes = Encoding.UTF8.GetBytes(GameState.GetUnobfuscatedRunState());
				_userReport.Attachments.Add(new UserReportAttachment("runstate_data", "runstate_data", "application/json", runStateBytes));
			}
			Dictionary<string, object> errors = new Dictionary<string, object>();
			try
			{
				// A missing backup directory is written into Error.txt instead of failing the
				// report; other exceptions from reading backups reach the caller.
				AddBackupedFilesToReport(_userReport, GameState.GetBackupedStates(4));
			}
			catch (DirectoryNotFoundException value)
			{
				errors.Add("Backuped_States_Directory", value);
			}
			if (errors.Count > 0)
			{
				_userReport.Attachments.Add(new UserReportAttachment("Error.txt", "Error.txt", "text/plain", Encoding.UTF8.GetBytes(errors.EToReadableString())));
			}
			// Language is sent both as a dimension and as a field.
			_userReport.Dimensions.Add(new UserReportNamedValue("Game.version", Application.version));
			_userReport.Dimensions.Add(new UserReportNamedValue("Game.lang", GameConfig.Configuration.CurrentLanguage.ToString()));
			_userReport.Fields.Add(new UserReportNamedValue("Game.Mode", GameConfig.Configuration.PlayMode.ToString()));
			_userReport.Fields.Add(new UserReportNamedValue("Game.lang", GameConfig.Configuration.CurrentLanguage.ToString()));
			_userReport.Fields.Add(new UserReportNamedValue("Game.FullVersionId", GlobalGameSettings.VersionId.ToString()));
			_userReport.Fields.Add(new UserReportNamedValue("Game.IsDebugShortcutActive", DebugShortcuts.IsActive.ToString()));
			ReportInProgress = true;
			for (int i = 0; i < _userReport.Screenshots.Count; i++)
			{
				UserReportScreenshot userReportScreenshot = _userReport.Screenshots[i];
				// Keeps screenshots between 512 and 1920 on each side, inclusive. Removing at i
				// and stepping i back re-checks the element that shifted into that slot, so widths
				// 400, 1920 and 2560 leave only the 1920 one.
				bool isTooSmall = userReportScreenshot.Width < 512 || userReportScreenshot.Height < 512;
				bool isTooLarge = userReportScreenshot.Width > SCREENSHOTS_SIZE || userReportScreenshot.Height > SCREENSHOTS_SIZE;
				if (isTooSmall || isTooLarge)
				{
					_userReport.Screenshots.RemoveAt(i);
					i--;
				}
			}
			// The callback adds the new screenshot and, only when a callback was supplied, trims
			// to the two newest before calling it.
			UnityUserReporting.CurrentClient.TakeScreenshot(SCREENSHOTS_SIZE, SCREENSHOTS_SIZE, delegate(UserReportScreenshot s)
			{
				_userReport.Screenshots.Add(s);
				if (_callback != null)
				{
					while (_userReport.Screenshots.Count > 2)
					{
						_userReport.Screenshots.RemoveAt(0);
					}
					_callback();
				}
			});
			// Keeps the two most recent screenshots by dropping from the front of the list as it
			// stands when TakeScreenshot returns.
			while (_userReport.Screenshots.Count > 2)
			{
				_userReport.Screenshots.RemoveAt(0);
			}
			if (UserReportCSSpecifics.OnBugReportOpened != null)
			{
				UserReportCSSpecifics.OnBugReportOpened();
			}
		}

		public static void BugReportClosed()
		{
			ReportInProgress = false;
			if (UserReportCSSpecifics.OnBugReportClosed != null)
			{
				UserReportCSSpecifics.OnBugReportClosed();
			}
		}

		private static void AddBackupedFilesToReport(UserReport _userReport, string[] _backupedFiles)
		{
			if (_backupedFiles.Length == 0)
			{
				return;
			}
			string[] array = _backupedFiles;
			foreach (string text in array)
			{
				// Each file is attached under its parent folder and file name: a path ending in
				// b/c.txt is attached as b/c.txt, joined with the platform path separator, with
				// file name c.txt.
				byte[] bytes = File.ReadAllBytes(text);
				string fileName = Path.GetFileName(text);
				string fileName2 = Path.GetFileName(Path.GetDirectoryName(text));
				_userReport.Attachments.Add(new UserReportAttachment(Path.Combine(fileName2, fileName), fileName, "text/plain", bytes));
			}
		}

		private static void DeactivateShortcuts()
		{
			ChangeDebugShortcustState(_isActive: false);
		}

		private static void ActivateShortcuts()
		{
			ChangeDebugShortcustState(_isActive: true);
		}

		private static void ChangeDebugShortcustState(bool _isActive)
		{
			// The debug shortcuts are changed only when an instance exists.
			if (DebugShortcuts.HasInstance)
			{
				DebugShortcuts.Instance.enabled = _isActive;
			}
		}

		public static void ShowUserReport()
		{
			// Starts a report through the first UserReportingScript found in the loaded scenes.
			UnityEngine.Object.FindObjectOfType<UserReportingScript>().CreateUserReport();
		}
	}
}
