// Stand-in for Unity user reporting's UserReportNamedValue (a name and its value), written from this project's calls.
namespace Unity.Cloud.UserReporting
{
	public struct UserReportNamedValue
	{
		public UserReportNamedValue(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }

		public string Value { get; set; }
	}
}
