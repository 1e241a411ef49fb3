// Stand-in for Unity user reporting's UserReportScreenshot (the size and frame of a screenshot; no pixels are captured), written from this project's calls.
namespace Unity.Cloud.UserReporting
{
	public struct UserReportScreenshot
	{
		public int FrameNumber { get; set; }

		public int Width { get; set; }

		public int Height { get; set; }

		public string DataBase64 { get; set; }
	}
}
