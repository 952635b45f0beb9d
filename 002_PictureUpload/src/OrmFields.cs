/*
 * Holds the upload-form field values that are read from the upload page and posted back with each
 * batch of files.
 */
namespace PictureUpload
{
	struct OrmFields
	{
		public string OrmJobId;
		public string ClaimNo;
		public string ClaimSystem;
		public string OurClient;
		public string CycleNo;
		public string RegO;
		public string PropNum;
	}
}
