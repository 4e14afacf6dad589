/*
 * Tests each licensing piece on its own. LicenseValidator is checked against built license data
 * and a request host, GetHostBase against host names, LicenseReader against bad files, and
 * LicenseService with no license file present. RequestTo wraps a TestRequest in an HttpContext so
 * that only the server name varies between cases.
 */
using System;
using System.IO;
using System.Web;
using AjaxUploader.Licensing;
using Xunit;

namespace AjaxUploader.Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// The data is already marked valid, so each verdict comes from the validator's own checks.
        /// The host defaults to empty.
        /// </summary>
        private static LicenseData License(string type, DateTime expires, string host = "", string version = "510652")
        {
            return new LicenseData { ProductVersion = version, LicenseType = type, ExpiresDate = expires, RemoteHost = host, IsValid = true };
        }

        private static HttpContext RequestTo(string host)
        {
            return new HttpContext(new TestRequest("/") { Host = host });
        }

        [Fact]
        public void ValidatorAppliesEachTypesRules()
        {
            var past = DateTime.Now.AddDays(-1);
            var future = DateTime.Now.AddDays(30);

            Assert.Equal(LicenseEdition.Trial, LicenseValidator.Validate(License("0", future), RequestTo("localhost")).Edition);
            Assert.False(LicenseValidator.Validate(License("0", past), RequestTo("localhost")).IsValid);
            Assert.False(LicenseValidator.Validate(License("0", future), RequestTo("www.example.com")).IsValid);

            // Types 1 and 3 pass with a past expiry. Type 1 matches on the host base, so a sibling
            // subdomain passes. Type 3 passes when the license host equals the request's host
            // base, and fails for a subdomain.
            Assert.True(LicenseValidator.Validate(License("1", past, "shop.example.com"), RequestTo("www.example.com")).IsValid);
            Assert.False(LicenseValidator.Validate(License("1", past, "example.com"), RequestTo("www.other.org")).IsValid);
            Assert.True(LicenseValidator.Validate(License("3", past, "example.com"), RequestTo("www.example.com")).IsValid);
            Assert.False(LicenseValidator.Validate(License("3", past, "shop.example.com"), RequestTo("www.example.com")).IsValid);

            Assert.True(LicenseValidator.Validate(new LicenseData { ProductVersion = "5.1", LicenseType = "2", RemoteAddress = "10.0.0.1;127.0.0.1" }, RequestTo("www.example.com")).IsValid);
            Assert.False(LicenseValidator.Validate(new LicenseData { ProductVersion = "5.1", LicenseType = "2", RemoteAddress = "10.0.0.1" }, RequestTo("www.example.com")).IsValid);

            Assert.False(LicenseValidator.Validate(License("4", past), RequestTo("www.example.com")).IsValid);
            // For type 4 an ordinary past date makes the result invalid, while the 1999-01-01 date
            // yields the Developer edition.
            Assert.Equal(LicenseEdition.Developer, LicenseValidator.Validate(License("4", new DateTime(1999, 1, 1)), RequestTo("www.example.com")).Edition);
            Assert.Equal(LicenseEdition.Enterprise, LicenseValidator.Validate(License("5", past), RequestTo("www.example.com")).Edition);

            // An unknown type fails, and so does a product version of 4.0, even on localhost with
            // a future expiry.
            Assert.False(LicenseValidator.Validate(License("9", future), RequestTo("localhost")).IsValid);
            Assert.False(LicenseValidator.Validate(License("5", future, version: "4.0"), RequestTo("localhost")).IsValid);
        }

        [Theory]
        [InlineData("example.com", "example.com")]
        [InlineData("WWW.Example.com", "example.com")]
        [InlineData("shop.example.com.au", "example.com.au")]
        [InlineData("www.example.de", "example.de")]
        [InlineData("a.b.example.de", "a.b.example.de")]
        public void HostBaseIsTheRegistrableDomain(string host, string expected)
        {
            Assert.Equal(expected, LicenseValidator.GetHostBase(host));
        }

        [Fact]
        public void ReaderRefusesMissingAndMalformedFiles()
        {
            // GetTempFileName creates the file, so the finally block always has one to delete. The
            // path with ".missing" appended was never created.
            var path = Path.GetTempFileName();
            try
            {
                Assert.Null(LicenseReader.ReadFromFile(path + ".missing"));

                // A file that holds only the double 2.0 is refused.
                File.WriteAllBytes(path, BitConverter.GetBytes(2.0d));
                Assert.Null(LicenseReader.ReadFromFile(path));

                // A file that starts with 3.0 but puts int.MaxValue after the padding is refused.
                using (var writer = new BinaryWriter(File.Create(path)))
                {
                    writer.Write(3.0d);
                    writer.Write(new byte[123]);
                    writer.Write(int.MaxValue);
                }
                Assert.Null(LicenseReader.ReadFromFile(path));

                // A file with the full sequence of ints and zero-filled byte runs is still
                // refused.
                using (var writer = new BinaryWriter(File.Create(path)))
                {
                    writer.Write(3.0d);
                    writer.Write(new byte[123]);
                    writer.Write(8);
                    writer.Write(new byte[8]);
                    writer.Write(new byte[234]);
                    writer.Write(16);
                    writer.Write(new byte[16]);
                }
                Assert.Null(LicenseReader.ReadFromFile(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WithoutALicenceFileTheControlsAreUnlicensed()
        {
            // The run has no license file in place, so IsLicensed must be false.
            Assert.False(LicenseService.IsLicensed());
        }
    }
}
