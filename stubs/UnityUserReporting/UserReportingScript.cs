// Stand-in for Unity user reporting's UserReportingScript (the component that creates a user report), written from this project's calls.
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;

public class UserReportingScript : MonoBehaviour
{
	public UserReport CurrentUserReport { get; private set; }

	public bool IsCreatingUserReport { get; private set; }

	// Creates a report with a screenshot of the end of this frame; CurrentUserReport holds it.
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
				CurrentUserReport = _report;
				IsCreatingUserReport = false;
			});
		});
	}
}
