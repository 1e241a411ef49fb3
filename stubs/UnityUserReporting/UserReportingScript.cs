// Stand-in for Unity user reporting's UserReportingScript (the component that creates a user report), written from this project's calls.
using System.Reflection;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;
using UnityEngine.Events;

public class UserReportingScript : MonoBehaviour
{
	public UserReport CurrentUserReport { get; private set; }

	public bool IsCreatingUserReport { get; private set; }

	// Creates a report with a screenshot of the end of this frame, which the game's subclass adapts (its static
	// AdaptUserReport, which the game's own copy of this script calls); CurrentUserReport holds it once adapted.
	public void CreateUserReport()
	{
		if (IsCreatingUserReport)
			return;

		IsCreatingUserReport = true;
		UnityUserReporting.CurrentClient.CreateUserReport(_report =>
		{
			UnityUserReporting.CurrentClient.TakeScreenshot(2048, 2048, _screenshot =>
			{
				_report.Screenshots.Add(_screenshot);
				UnityAction created = () =>
				{
					CurrentUserReport = _report;
					IsCreatingUserReport = false;
				};
				if (!CallGame("AdaptUserReport", _report, created))
					created();
			});
		});
	}

	// Closes the report without sending it; the game's subclass hears it (its static BugReportClosed).
	public void CancelUserReport()
	{
		CurrentUserReport = null;
		CallGame("BugReportClosed");
	}

	// The game's subclass lives in the game's assembly, which this one can't name: its static method is found by name.
	private bool CallGame(string _method, params object[] _arguments)
	{
		MethodInfo method = GetType().GetMethod(_method, BindingFlags.Public | BindingFlags.Static);
		method?.Invoke(null, _arguments);
		return method != null;
	}
}
