/*
 * Checks that WWWForm.Build emits fields and files in the order added, each part opened by CRLF
 * and the boundary, with a closing boundary at the end.
 */
using System.Text;
using Secure.Net;
using Xunit;

public class WWWFormTests
{
	[Fact]
	public void BuildsMultipartBodyWithFieldsAndFiles()
	{
		var form = new WWWForm();
		form.AddField("name", "model");
		form.AddBinaryData("file", Encoding.ASCII.GetBytes("abc"), "file.zip", "application/zip");
		// With no file name or type given, the expected part uses the field name as filename and
		// application/octet-stream.
		form.AddBinaryData("raw", new byte[] { 1 });
		string body = Encoding.UTF8.GetString(form.Build());
		// The expected text is built from the form's own boundary rather than a fixed one.
		string b = form.Boundary;
		Assert.Equal(
			"\r\n--" + b + "\r\nContent-Disposition: form-data; name=\"name\"\r\n\r\nmodel" +
			"\r\n--" + b + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"file.zip\"\r\nContent-Type: application/zip\r\n\r\nabc" +
			"\r\n--" + b + "\r\nContent-Disposition: form-data; name=\"raw\"; filename=\"raw\"\r\nContent-Type: application/octet-stream\r\n\r\n\u0001" +
			"\r\n--" + b + "--\r\n", body);
	}
}
