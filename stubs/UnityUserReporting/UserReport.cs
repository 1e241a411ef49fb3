// Stand-in for Unity user reporting's UserReport (a report built locally and sent nowhere), written from this project's calls.
using System.Collections.Generic;

namespace Unity.Cloud.UserReporting
{
	public class UserReport
	{
		public string Summary { get; set; }

		public List<UserReportAttachment> Attachments { get; set; } = new List<UserReportAttachment>();

		public List<UserReportNamedValue> Dimensions { get; set; } = new List<UserReportNamedValue>();

		public List<UserReportNamedValue> Fields { get; set; } = new List<UserReportNamedValue>();

		public List<UserReportScreenshot> Screenshots { get; set; } = new List<UserReportScreenshot>();
	}
}
