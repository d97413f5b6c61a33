/*
 * Drives the web part end to end over HTTP against one shared server. Start runs the example/start
 * script once for the class and takes the page address from its output. Post fetches the page
 * afresh, copies its hidden ASP.NET fields, fills controls found by the ending of their names, and
 * posts the form; Apply and Add build on it for the settings and new-user forms. The tests check
 * the returned HTML, the registry values Apply stores, and a direct LDAP bind as a new user. As
 * the directory and settings are shared, each test that needs settings calls Apply first, and
 * added users get random names.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Novell.Directory.Ldap;
using WPTools;
using Xunit;

namespace ADUserWebpart.Tests
{
    // Uses the web part through the example page as a browser does; example/start serves it
    // with the domain example.test, whose administrator's password is m_kAdminPass.
    public class WebPartTests
    {
        private const string m_kAdminPass = "Admin-Pass1";
        private const string m_kAdmin = "Administrator@example.test";
        /// <summary>
        /// A static initializer, so the first use of the class runs Start once; if the start fails,
        /// every test of the class fails with it.
        /// </summary>
        private static readonly string m_sUrl = Start();

        private static string Start()
        {
            // The script is looked up four folders above the test binaries, so the build output
            // must keep that depth.
            ProcessStartInfo oInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/start"));
            oInfo.UseShellExecute = false;
            oInfo.RedirectStandardOutput = true;
            using (Process oProcess = Process.Start(oInfo))
            {
                // The script must print only the page address, since all its output, trimmed,
                // becomes m_sUrl; reading to the end before WaitForExit keeps a full pipe from
                // blocking the script.
                string sAddress = oProcess.StandardOutput.ReadToEnd().Trim();
                oProcess.WaitForExit();
                Assert.Equal(0, oProcess.ExitCode);
                return sAddress;
            }
        }

        // Posts the form back with its hidden fields and the given controls' values, button included.
        private static string Post(params string[] sFields)
        {
            string sPage = new WebClient().DownloadString(m_sUrl);
            NameValueCollection oForm = new NameValueCollection();
            // Hidden fields such as __VIEWSTATE are carried over so the post-back is accepted; the
            // pattern needs the attributes in the order name, id, value.
            foreach (Match oHidden in Regex.Matches(sPage, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                oForm[oHidden.Groups[1].Value] = oHidden.Groups[2].Value;
            }
            // sFields must hold pairs of control id and value; the full name is found by its "$id"
            // ending, so m_kADPath matches m_kPart$ctl00$m_kADPath, and an id not on the page
            // gives an empty field name.
            for (int i = 0; i < sFields.Length; i += 2)
            {
                oForm[Regex.Match(sPage, "name=\"([^\"]*\\$" + sFields[i] + ")\"").Groups[1].Value] = sFields[i + 1];
            }
            return Encoding.UTF8.GetString(new WebClient().UploadValues(m_sUrl, oForm));
        }

        private static string Apply(string sPass)
        {
            // The same password goes in the password and confirm fields so the confirmation
            // matches.
            return Post("m_kADPath", "example.test", "m_kADAccessAccount", m_kAdmin,
                "m_kADAccessPassword", sPass, "m_kConfirmPass", sPass, "m_kApplyCredentials", "Apply");
        }

        private static string Add(string sUsername, string sName, string sEmail, string sPass)
        {
            return Post("m_kNewUsername", sUsername, "m_kNewName", sName, "m_kNewEmail", sEmail,
                "m_kNewPass", sPass, "m_kNewPassConfirm", sPass, "m_kAdd", "Add");
        }

        [Fact]
        public void ShowsSettingsForm()
        {
            string sPage = new WebClient().DownloadString(m_sUrl);

            Assert.Matches("<td[^>]*>Domain</td><td[^>]*><input type=\"text\"[^>]*\\$m_kADPath\"", sPage);
            Assert.Matches("<td>Account</td><td><input type=\"text\"[^>]*\\$m_kADAccessAccount\"", sPage);
            Assert.Matches("<td>Password</td><td><input type=\"password\"[^>]*\\$m_kADAccessPassword\"", sPage);
            Assert.Matches("<td>Confirm password</td><td><input type=\"password\"[^>]*\\$m_kConfirmPass\"", sPage);
            Assert.Matches("<input type=\"submit\"[^>]*\\$m_kApplyCredentials\" value=\"Apply\"", sPage);
        }

        [Fact]
        public void ApplyStoresSettingsAndListsEnabledUsers()
        {
            string sPage = Apply(m_kAdminPass);

            // Administrator's row has empty first and third cells; Guest is expected to be left
            // out, as only enabled users should be listed.
            Assert.Contains("<td></td><td>Administrator</td><td></td>", sPage);
            Assert.DoesNotContain("<td>Guest</td>", sPage);
            // The domain typed as example.test must be stored as the LDAP path of its Users
            // container, and the password only in the form FixSettings gives, which RepairValue
            // turns back.
            using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey("Software\\evlevik\\ADWebPart"))
            {
                Assert.Equal("LDAP://CN=Users, DC=example, DC=test", oKey.GetValue("Path"));
                Assert.Equal(m_kAdmin, oKey.GetValue("User"));
                Assert.NotEqual(m_kAdminPass, oKey.GetValue("Pass"));
                Assert.Equal(m_kAdminPass, new DataManager().RepairValue((string)oKey.GetValue("Pass")));
            }
        }

        [Fact]
        public void LaterVisitShowsSavedSettingsAndUsers()
        {
            Apply(m_kAdminPass);
            // A plain GET without post-back must show the stored values, so settings outlive the
            // request that applied them.
            string sPage = new WebClient().DownloadString(m_sUrl);

            Assert.Contains("value=\"example.test\" name=\"m_kPart$ctl00$m_kADPath\"", sPage);
            Assert.Contains("value=\"" + m_kAdmin + "\" name=\"m_kPart$ctl00$m_kADAccessAccount\"", sPage);
            Assert.Contains("<td>Administrator</td>", sPage);
        }

        [Fact]
        public void AddCreatesEnabledUserWithPassword()
        {
            // "u" plus 12 hex digits, such as u3f2a9c0b1d4e, keeps reruns from colliding with
            // users left by earlier runs.
            string sUsername = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Apply(m_kAdminPass);

            string sPage = Add(sUsername, "Name " + sUsername, sUsername + "@example.test", "New-Pass1");
            Assert.Contains("<td>" + sUsername + "</td><td>Name " + sUsername + "</td><td>" + sUsername + "@example.test</td>", sPage);
            // Bind throws if the logon fails, so reaching Disconnect proves the account was
            // created with that password and can log on.
            LdapConnection oConnection = new LdapConnection();
            oConnection.Connect("127.0.0.1", LdapConnection.DEFAULT_PORT);
            oConnection.Bind(LdapConnection.Ldap_V3, "EXAMPLE\\" + sUsername, "New-Pass1");
            oConnection.Disconnect();

            // An empty e-mail must give an empty third cell rather than fail.
            sPage = Add(sUsername + "x", "Name " + sUsername + "x", "", "New-Pass1");
            Assert.Contains("<td>" + sUsername + "x</td><td>Name " + sUsername + "x</td><td></td>", sPage);

            // The comma, special in a DN, must not break creation, and the ampersand must come
            // back HTML-encoded.
            sPage = Add(sUsername + "y", "Doe & Co, " + sUsername, "", "New-Pass1");
            Assert.Contains("<td>" + sUsername + "y</td><td>Doe &amp; Co, " + sUsername + "</td><td></td>", sPage);
        }

        [Fact]
        public void ApplyWithWrongPasswordHidesUsersAndShowsMessage()
        {
            string sPage = Apply("Wrong-Pass1");

            // A failed bind must leave out the user table entirely and show the LDAP error text in
            // a span.
            Assert.DoesNotContain("m_kUserTable", sPage);
            Assert.Contains("<span>Invalid Credentials</span>", sPage);
        }

        [Fact]
        public void AddOfExistingNameShowsPathUserAndMessage()
        {
            Apply(m_kAdminPass);

            string sPage = Add("u" + Guid.NewGuid().ToString("N").Substring(0, 12), "Administrator", "", "New-Pass1");
            // The message joins path, account and LDAP error with ", " and ends in a break; the
            // display name Administrator collides with the existing entry even though the username
            // is new.
            Assert.Contains("LDAP://CN=Users, DC=example, DC=test, " + m_kAdmin + ", Entry Already Exists<br>", sPage);
        }
    }
}
