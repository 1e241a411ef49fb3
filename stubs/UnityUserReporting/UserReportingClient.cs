// Stand-in for Unity user reporting's client (creates reports and screenshots locally; sends nothing), written from this project's calls.
using System;
using UnityEngine;

namespace Unity.Cloud.UserReporting.Client
{
	public class UserReportingClient
	{
		public void CreateUserReport(Action<UserReport> callback)
		{
			// Unlike the real client, this stub adds no device data, events or metrics to the
			// report.
			UserReport report = new UserReport { Summary = string.Empty };
			callback?.Invoke(report);
		}

		// The screenshot is taken at the end of the current frame: its size is the screen's, scaled down to fit the maximum.
		public void TakeScreenshot(int maximumWidth, int maximumHeight, Action<UserReportScreenshot> callback)
		{
			int frame = Time.frameCount;
			Action onFrameEnd = null;
			onFrameEnd = () =>
			{
				Engine.Ticking -= onFrameEnd;
				float scale = Math.Min(1f, Math.Min(maximumWidth / (float)Math.Max(1, Screen.width), maximumHeight / (float)Math.Max(1, Screen.height)));
				UserReportScreenshot screenshot = new UserReportScreenshot
				{
					FrameNumber = frame,
					Width = Math.Max(1, (int)(Screen.width * scale)),
					Height = Math.Max(1, (int)(Screen.height * scale)),
					DataBase64 = string.Empty
				};
				callback?.Invoke(screenshot);
			};
			Engine.Ticking += onFrameEnd;
		}
	}
}
