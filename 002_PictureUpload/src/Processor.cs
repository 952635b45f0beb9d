/*
 * Uploads image or PDF files to a claims web site, and optionally to a second site, for the job
 * matched by a quote or claim id. PerformUpload cuts the list into batches of up to 20.
 * ActualUpload handles each batch: it logs in, reads the job ids from the worklist, loads the
 * upload page and reads its form fields, then posts those fields with the files. FinalPart checks
 * each response for a success phrase, logs the result and deletes the batch only when every
 * enabled upload succeeded.
 */
using PictureUpload.Lib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using System.IO;
using System.Net;
using CoreLibrary;

namespace PictureUpload
{
	public class Processor
	{

		public static void PerformUpload(List<string> uploadFiles, string claimId, string quoteId, bool uploadOrm, bool uploadPt, bool deleteFiles)
		{
			// Only an empty quoteId falls back to claimId, and the chosen text is what
			// ParseWorkPage searches for in the worklist.
			string searchPart = quoteId;
			if (searchPart == "")
				searchPart = claimId;

			if (uploadFiles.Count == 0)
			{
				throw new Exception("No files to upload!");
			}

			List<string> batchUploads = new List<string>();
			foreach (string file in uploadFiles)
			{
				// Flushing before the add keeps each batch at no more than 20, so 45 files go out
				// as 20, 20 and then 5 in the final call.
				if (batchUploads.Count == 20)
				{
					ActualUpload(batchUploads, searchPart, uploadPt, deleteFiles);
					batchUploads.Clear();
				}
				batchUploads.Add(file);
			}
			ActualUpload(batchUploads, searchPart, uploadPt, deleteFiles);
		}

		private static void ActualUpload(List<string> fileList, string searchPart, bool uploadPt, bool deleteFiles)
		{
			string ormCookies;
			CookieContainer ormReuse;
			// A failed login ends only this batch, without an error; PerformUpload moves on to the
			// next batch, which logs in again.
			bool authOk = AuthCookieManager.HandleAuth(out ormCookies, out ormReuse);
			if (!authOk)
			{
				return;
			}

			string jobId;
			string reqId;
			// The string that HandleAuth returns through ormCookies is what gets parsed here as
			// the worklist HTML.
			ParseWorkPage(ormCookies, searchPart, out jobId, out reqId);

			string uploadPageUrl = "https://claims.iag.co.nz/ormweb/repairer/upload.do?workNumber=" + jobId +
			                          "&r4qId=" + reqId;
			string uploadFormResp = NetworkTools.HttpGet(uploadPageUrl,
				ref ormReuse, "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:31.0) Gecko/20130401 Firefox/31.0");

			// An applet tag means the account uses the applet uploader; once SetHtmlForm has saved
			// the preferences, the page is fetched again before it is parsed.
			if (uploadFormResp.Contains("<applet name="))
			{
				SetHtmlForm(ref ormReuse);
				VisualLogger.LogInfo("Switching ORM to html upload...", false);
				RemoteLog.LogMsg("Switching ORM to html upload.", LogLevel.Normal, true);
				uploadFormResp = NetworkTools.HttpGet(uploadPageUrl,
					ref ormReuse, "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:31.0) Gecko/20130401 Firefox/31.0");
			}

			OrmFields fields = new OrmFields();
			ParseUploadPage(uploadFormResp, ref fields);

			Dictionary<string, object> formData = CreateFormData(fileList, fields);
			string ormResp = NetRequests.MultiPartUpload("https://claims.iag.co.nz/docmgt/docmgr/upload.do",
				formData, ormReuse, "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:31.0) Gecko/20130401 Firefox/31.0");

			// The placeholder contains no success phrase, so when the second upload is off,
			// FinalPart treats it as succeeded through !ptEnabled.
			string ptResp = "Empty";
			if (uploadPt)
			{
				// The form data is built again, so the files are read again, and this second post
				// is sent without any cookies.
				formData = CreateFormData(fileList, fields);
				ptResp = NetRequests.MultiPartUpload("https://www.partstrader.co.nz/photouploadinterface/photouploadinterface.aspx",
					formData, null, "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:31.0) Gecko/20130401 Firefox/31.0");
			}

			FinalPart(fileList, ormResp, ptResp, uploadPt, deleteFiles);
		}

		private static void FinalPart(List<string> fileList, string ormResp, string ptResp, bool ptEnabled, bool deleteFiles)
		{
			// Success is detected only by a phrase in the returned HTML, so any other response,
			// including an error page, counts as a failure.
			bool ormSuccess = ormResp.Contains("You have successfully uploaded");
			bool ptSuccess = ptResp.Contains("Your photos have been uploaded") || !ptEnabled;
			if (ormSuccess)
			{
				foreach (string file in fileList)
				{
					VisualLogger.LogInfo("File: " + Path.GetFileName(file) + " was uploaded to ORM", true);
				}
			}
			else
			{
				RemoteLog.LogMsg("ORM upload result: " + ormResp, LogLevel.Error, true);
				VisualLogger.LogError("Error occured during uploading to ORM!", true);
			}

			if (ptSuccess && ptEnabled)
			{
				foreach (string file in fileList)
				{
					VisualLogger.LogInfo("File: " + Path.GetFileName(file) + " was uploaded to PartsTrader", true);
				}
			}
			else
			{
				if (ptEnabled)
				{
					RemoteLog.LogMsg("PartsTrader upload result: " + ptResp, LogLevel.Error, true);
					VisualLogger.LogError("Error occured during uploading to PartsTrader!", true);
				}
			}

			if (ormSuccess && ptSuccess)
			{
				VisualLogger.LogInfo("Upload finished", true);
			}

			// Files are deleted only when the claims upload succeeded and the second upload either
			// succeeded or was switched off.
			if (deleteFiles && ormSuccess && ptSuccess)
			{
				foreach (string file in fileList)
				{
					File.Delete(file);
				}
				VisualLogger.LogInfo("Deleting files...", true);
			}
		}

		/// <summary>
		/// Each file adds docs[i], docman[i] and partstrader[i], with i starting again at 0 in
		/// every batch, so no key repeats within one dictionary.
		/// </summary>
		private static Dictionary<string, object> CreateFormData(List<string> fileList, OrmFields fields)
		{
			Dictionary<string, object> formData = new Dictionary<string, object>();
			formData.Add("claimNo", fields.ClaimNo);
			formData.Add("claimSystem", fields.ClaimSystem);
			formData.Add("ourClient", fields.OurClient);
			formData.Add("cycleNo", fields.CycleNo);
			formData.Add("rego", fields.RegO);
			formData.Add("propertyNo", fields.PropNum);
			formData.Add("m", "1024");
			formData.Add("ormJobId", fields.OrmJobId);

			for (int i = 0; i < fileList.Count; i++)
			{
				byte[] dataBytes = File.ReadAllBytes(fileList[i]);
				string dataName = Path.GetFileName(fileList[i]);

				string dataParam = "docs[" + i + "]";
				string dataType = "image/jpeg";
				// The check ignores case, so scan.PDF is sent as application/pdf, while any other
				// extension, .png included, is labelled image/jpeg.
				if (Path.GetExtension(fileList[i]).ToLower() == ".pdf")
				{
					dataType = "application/pdf";
				}
				formData.Add(dataParam, new PictureUpload.Lib.FormUpload.FileParameter(dataBytes, dataName, dataType));

				formData.Add("docman[" + i + "]", "true");
				formData.Add("partstrader[" + i + "]", "true");
			}

			return formData;
		}

		/// <summary>
		/// Fields are read by position among the form's direct input children: inputs 0 to 5 and
		/// input 7 are used and input 6 is skipped, so at least 8 are needed.
		/// </summary>
		private static void ParseUploadPage(string uploadPage, ref OrmFields fields)
		{
			try
			{
				// HtmlAgilityPack does not nest a form's children inside it by default; removing
				// the flag makes the inputs child elements of the form.
				HtmlNode.ElementsFlags.Remove("form");
				HtmlDocument htmlDoc = new HtmlDocument();
				htmlDoc.LoadHtml(uploadPage);
				HtmlNode inputForm = htmlDoc.DocumentNode.SelectNodes("//form")[0];

				var formElements = inputForm.Elements("input");
				if (formElements.Count() < 8)
					throw new Exception("Number of form elements in input form is too small!");

				fields.ClaimNo = formElements.ElementAt(0).Attributes["value"].Value;
				fields.ClaimSystem = formElements.ElementAt(1).Attributes["value"].Value;
				fields.OurClient = formElements.ElementAt(2).Attributes["value"].Value;
				fields.CycleNo = formElements.ElementAt(3).Attributes["value"].Value;
				fields.RegO = formElements.ElementAt(4).Attributes["value"].Value;
				fields.PropNum = formElements.ElementAt(5).Attributes["value"].Value;
				fields.OrmJobId = formElements.ElementAt(7).Attributes["value"].Value;
			}
			catch (Exception ex)
			{
				Logger.LogMsg("ParseUploadPage Exception: " + ex.Message);
				Logger.LogMsg("Upload page: " + uploadPage);
				// Any failure here, such as a missing form or value attribute, deletes the saved
				// cookies.dat and throws a new exception; the original message and the page go
				// only to the log.
				File.Delete(Path.Combine(
					Pathes.GetAppFolder(), "cookies.dat"));
				throw new Exception("Error in upload page parsing. HTML upload form should be selected in site settings!");
			}
		}

		private static void ParseWorkPage(string workListPage, string searchPart, out string jobId, out string reqId)
		{
			HtmlNode.ElementsFlags.Remove("form");
			HtmlDocument htmlDoc = new HtmlDocument();
			htmlDoc.LoadHtml(workListPage);

			// Function must return node with onclick handler.
			HtmlNodeCollection foundTds = htmlDoc.DocumentNode.SelectNodes("//text()[contains(., '" + searchPart + "')]/..");

			// Exactly one matching text is accepted, and an exception here stops every remaining
			// batch.
			if (foundTds == null || foundTds.Count == 0)
			{
				throw new Exception("Data for specified query was not found!");
			}
			if (foundTds.Count > 1)
			{
				throw new Exception("Multiple entries for query!");
			}
			// The row is the grandparent of the matched text. Its onclick onWorklistItemClick(123,
			// 456) is stripped to 123,456, which gives jobId 123 and reqId 456.
			HtmlNode foundTr = foundTds[0].ParentNode;
			string onClick = foundTr.Attributes["onclick"].Value;
			onClick = onClick.Replace("onWorklistItemClick(", "").Replace(" ", "").Replace(")", "");
			string[] pars = onClick.Split(',');
			if (pars.Length != 2)
			{
				throw new Exception("Bad worklist onclick parameters!");
			}
			jobId = pars[0];
			reqId = pars[1];
		}

		/// <summary>
		/// Takes the fifth input on the preferences page and posts its value back with the save
		/// command; the // in the XPath counts inputs across the whole page.
		/// </summary>
		private static void SetHtmlForm(ref CookieContainer cookies)
		{
			string preferencePage = NetworkTools.HttpGet("https://claims.iag.co.nz/orm/ormweb/myPreferences.do", ref cookies,
				"Mozilla/5.0 (Windows NT 6.1; WOW64; rv:31.0) Gecko/20130401 Firefox/31.0");
			HtmlNode.ElementsFlags.Remove("form");
			HtmlDocument htmlDoc = new HtmlDocument();
			htmlDoc.LoadHtml(preferencePage);
			HtmlNode inputForm = htmlDoc.DocumentNode.SelectNodes("//form")[0];
			HtmlNodeCollection formElements = inputForm.SelectNodes("//input");
			if (formElements.Count() < 5)
				throw new Exception("Number of form elements in input form is too small!");
			string maxLengthParam = formElements.ElementAt(4).Attributes["value"].Value;
			
			StringBuilder data = new StringBuilder();
			data.Append("cmdUpdateCompanyList=&cmdWorklistDelete=&cmdSave=Save&");
			data.Append("tableItemTextMaxLength=").Append(maxLengthParam).Append("&");
			
			NetworkTools.HttpPost("https://claims.iag.co.nz/orm/ormweb/myPreferences.do", data.ToString(), ref cookies, null);
		}
	}
}
