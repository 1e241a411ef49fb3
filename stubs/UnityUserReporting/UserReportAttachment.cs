// Stand-in for Unity user reporting's UserReportAttachment (a named file joined to a report), written from this project's calls.
using System;

namespace Unity.Cloud.UserReporting
{
	public struct UserReportAttachment
	{
		public UserReportAttachment(string name, string fileName, string contentType, byte[] data)
		{
			Name = name;
			FileName = fileName;
			ContentType = contentType;
			DataBase64 = Convert.ToBase64String(data ?? new byte[0]);
		}

		public string Name { get; set; }

		public string FileName { get; set; }

		public string ContentType { get; set; }

		public string DataBase64 { get; set; }
	}
}
