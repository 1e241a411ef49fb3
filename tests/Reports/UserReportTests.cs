/*
 * Checks the bug report flow of UserReportCSSpecifics: opening a report builds one carrying the
 * game's attachments, fields and screenshots, and cancelling it clears the report and raises the
 * closed event. Attachment decodes the named attachment from Base64 as UTF-8 text and fails unless
 * exactly one attachment has that name.
 */
using System;
using System.Linq;
using System.Text;
using CryingSuns.Host;
using CryingSuns.Tests.NewGame;
using Unity.Cloud.UserReporting;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace CryingSuns.Tests.Reports
{
	[Collection("Engine")]
	public class UserReportTests : IDisposable
	{
		public void Dispose()
		{
			Scenes.Leave();
		}

		private static string Attachment(UserReport _report, string _name)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(_report.Attachments.Single(attachment => attachment.Name == _name).DataBase64));
		}

		[Fact]
		public void AReportCarriesTheGamesAttachmentsAndItsClosingIsHeard()
		{
			Engine.Reset();
			Program.BuildRootScene();
			Engine.Start(typeof(RootScene).Assembly);
			Engine.Run(5);
			UserReportCSSpecifics reporting = new GameObject("UserReporting").AddComponent<UserReportCSSpecifics>();
			int opened = 0;
			int closed = 0;
			UnityAction onOpened = () => opened++;
			UnityAction onClosed = () => closed++;
			// The counting handlers go onto static events, so the finally block removes them to
			// keep later tests from counting into these closures.
			UserReportCSSpecifics.OnBugReportOpened += onOpened;
			UserReportCSSpecifics.OnBugReportClosed += onClosed;
			try
			{
				UserReportCSSpecifics.ShowUserReport();
				Engine.Run(2);

				UserReport report = reporting.CurrentUserReport;
				Assert.Equal(1, opened);
				Assert.True(UserReportCSSpecifics.ReportInProgress);
				Assert.Equal("[rc]", report.Summary);
				// Only the first two attachments are checked, by name and order; any further ones
				// are ignored.
				Assert.Equal(new[] { "PlayerData.txt", "Console.txt" }, report.Attachments.Select(attachment => attachment.Name).Take(2));
				Assert.Contains("[chapter, ", Attachment(report, "PlayerData.txt"));
				Assert.Equal(new[] { "Game.Mode", "Game.lang", "Game.FullVersionId", "Game.IsDebugShortcutActive" }, report.Fields.Select(field => field.Name));
				Assert.NotEmpty(report.Screenshots);
				Assert.All(report.Screenshots, _screenshot => Assert.InRange(_screenshot.Width, 512, 1920));

				reporting.CancelUserReport();

				Assert.Equal(1, closed);
				Assert.False(UserReportCSSpecifics.ReportInProgress);
				Assert.Null(reporting.CurrentUserReport);
			}
			finally
			{
				UserReportCSSpecifics.OnBugReportOpened -= onOpened;
				UserReportCSSpecifics.OnBugReportClosed -= onClosed;
			}
		}

		[Fact]
		public void TheReportsPlayerDataListsTheRunsLatestEvents()
		{
			Scenes.StartNewRun();
			UserReportCSSpecifics reporting = new GameObject("UserReporting").AddComponent<UserReportCSSpecifics>();

			reporting.CreateUserReport();
			Engine.Run(2);

			string playerData = Attachment(reporting.CurrentUserReport, "PlayerData.txt");
			// The pattern expects the latest_events list to contain a run_start event for chapter
			// 1, sector 1, as a newly started run gives.
			Assert.Matches(@"\[latest_events, \[.*run_start \{chapter: 1, sector: 1, .*\}\]\]", playerData);
			reporting.CancelUserReport();
		}
	}
}
