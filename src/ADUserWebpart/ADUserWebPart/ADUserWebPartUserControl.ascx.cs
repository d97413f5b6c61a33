/*
 * Manages directory users from a SharePoint page: an administrator enters a dotted domain name and
 * an access account, and the control lists enabled user accounts and can create new ones. Applying
 * credentials writes the LDAP path, account name and encrypted password to a machine-wide registry
 * key under HKLM, then searches with the credentials just typed. LoadValues reads that key back,
 * decrypts the password with DataManager, refills the text boxes and rebuilds the user table in
 * code. It runs on the first request and at the end of both button handlers. Adding a user binds
 * with the stored settings, so credentials must be applied before Add can work, and errors show up
 * as a label holding the exception message.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.DirectoryServices;
using WPTools;

namespace ADUserWebpart.ADUserWebPart
{
    public partial class ADUserWebPartUserControl : UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // On postbacks the button handlers call LoadValues themselves, after their own work,
            // so the table shows the outcome of that work.
            if(!IsPostBack)
                LoadValues();
        }

        protected void m_kApplyCredentials_Click(object sender, EventArgs e)
        {
            string sLDAPPath = "LDAP://CN=Users";
            string[] sSections;
            string sFilter;
            string[] sAtts;
            Microsoft.Win32.RegistryKey oKey;
            DataManager oManager;
            string sPass;
            DirectoryEntry oEntry;
            DirectorySearcher oSearcher;
            SearchResultCollection oResults;

            string sName;
            string sEMail;
            string sCN;

            try
            {
            sSections = m_kADPath.Text.Split('.');
            foreach(string s in sSections)
            {
                sLDAPPath +=", DC=" + s;
            }
            
            // Matches user objects of category person and, through the bitwise AND matching rule,
            // leaves out those with userAccountControl bit 2 (account disabled) set.
            sFilter = "(&(objectCategory=person)(objectClass=user)(!userAccountControl:1.2.840.113556.1.4.803:=2))";
            sAtts = new string[] { "userPrincipalName", "name", "mail" };


            // Opened writable because the values are replaced below; OpenSubKey returns null when
            // the key does not exist yet, so it is created then.
            oKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\evlevik\\ADWebPart", true);
            if(oKey == null)
            {
                oKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\evlevik\\ADWebPart");
            }

            oManager = new DataManager();
            try
            {
                // DeleteValue throws when the value is absent, as on the first save, and the empty
                // catch ignores that.
                oKey.DeleteValue("Path");
            }
            catch
            { }
            oKey.SetValue("Path", sLDAPPath);


            try
            {
                oKey.DeleteValue("User");
            }
            catch
            { }
            oKey.SetValue("User", m_kADAccessAccount.Text);


            try
            {
                oKey.DeleteValue("Pass");
            }
            catch
            { }
            // Only the encrypted Base64 form reaches the registry; LoadValues and m_kAdd_Click
            // turn it back with RepairValue.
            sPass = oManager.FixSettings(m_kADAccessPassword.Text);
            oKey.SetValue("Pass", sPass);
            oKey.Close();


            // Binds with the typed account and password rather than the stored ones, so a wrong
            // password shows up here as an exception.
            using (oEntry = new DirectoryEntry(sLDAPPath, m_kADAccessAccount.Text, m_kADAccessPassword.Text))
            {

            using (oSearcher = new DirectorySearcher(oEntry, sFilter, sAtts))
            {
                oSearcher.Sort = new SortOption("userPrincipalName", System.DirectoryServices.SortDirection.Descending);
                // A nonzero PageSize makes the search paged, so results beyond the server's
                // per-query limit are still returned.
                oSearcher.PageSize = 1000;

                using (oResults = oSearcher.FindAll())
                {
                    foreach (SearchResult sr in oResults)
                    {
                        sCN = "";
                        sEMail = "";
                        sName = "";

                        try
                        {
                            // A result lacking an attribute has an empty value collection, so
                            // indexing [0] throws; each read has its own catch so the cell is left
                            // empty instead of losing the row.
                            sCN = (string)sr.Properties["name"][0];
                        }
                        catch
                        { }

                        try
                        {
                            sName = sr.Properties["userPrincipalName"][0].ToString().Split('@')[0];
                        }
                        catch
                        { }

                        try
                        {
                            sEMail = (string)sr.Properties["mail"][0];
                        }
                        catch
                        { }

                        TableRow oUserRow = new TableRow();
                        TableCell oUserCell = new TableCell();
                        // HtmlEncode makes directory values appear as literal text in the cell.
                        oUserCell.Text = HttpUtility.HtmlEncode(sName);
                        oUserRow.Cells.Add(oUserCell);

                        oUserCell = new TableCell();
                        oUserCell.Text = HttpUtility.HtmlEncode(sCN);
                        oUserRow.Cells.Add(oUserCell);

                        oUserCell = new TableCell();
                        oUserCell.Text = HttpUtility.HtmlEncode(sEMail);
                        oUserRow.Cells.Add(oUserCell);

                        m_kUserTable.Rows.Add(oUserRow);
                    } 
                } 
            } 

            oEntry.Close();
            // LoadValues clears every row after the first and rebuilds them from the settings just
            // stored, replacing the rows added above.
            LoadValues();

            // The table appears only once the search and reload have got through without an
            // exception.
            m_kBottomTable.Visible = true;
            }

            }
            catch(Exception oEx)
            {
                // Any failure, from the registry writes to the search, lands here and hides the
                // table.
                m_kBottomTable.Visible = false;

                Label oLabel = new Label();
                oLabel.Text = oEx.Message;

                this.Controls.Add(oLabel);
            }
        }

        protected void m_kAdd_Click(object sender, EventArgs e)
        {
            string sPath = "";
            string sPass = "";
            string sUser = "";

            try
            {

            Microsoft.Win32.RegistryKey oKey;
            DataManager oManager;

            // Opened read-only; if credentials were never applied the key is null and the next
            // line throws, which the catch below reports.
            oKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\evlevik\\ADWebPart");
            sPath = (string)oKey.GetValue("Path");
            sUser = (string)oKey.GetValue("User");
            sPass = (string)oKey.GetValue("Pass");
            oKey.Close();

            oManager = new DataManager();
            // Turns the stored Base64 value back into the plain password the bind needs.
            sPass = oManager.RepairValue(sPass);

            DirectoryEntry entry;
            DirectoryEntry oUserEntry;

            entry = new DirectoryEntry(sPath, sUser, sPass);
            // The regex puts a backslash before characters that are special in a distinguished
            // name, and before a leading space or # and a trailing space, e.g. "Smith, John"
            // becomes "CN=Smith\, John". The child exists only locally until CommitChanges.
            oUserEntry = entry.Children.Add("CN=" + Regex.Replace(m_kNewName.Text, "[,+\"\\\\<>;]|^[ #]| $", "\\$0"), "user");

            using (entry)
            using (oUserEntry)
            {
                // The same typed username serves as both the principal name and the SAM account
                // name.
                oUserEntry.Properties["userPrincipalName"].Value = m_kNewUsername.Text;
                oUserEntry.Properties["samAccountName"].Value = m_kNewUsername.Text;
                oUserEntry.Properties["displayName"].Value = m_kNewName.Text;

                if (m_kNewEmail.Text != string.Empty)
                {
                    oUserEntry.Properties["mail"].Value = m_kNewEmail.Text;
                }

                // The first commit creates the object in the directory, which has to happen before
                // SetPassword is invoked on it.
                oUserEntry.CommitChanges();
                oUserEntry.Invoke("SetPassword", new object[] { m_kNewPass.Text });

                // Reads the flags the directory stored on creation and clears bit 0x2 (disabled),
                // e.g. 0x222 becomes 0x220; the second commit writes that change.
                int i = (int)oUserEntry.Properties["userAccountControl"].Value;
                oUserEntry.Properties["userAccountControl"].Value = i & ~0x0002;

                oUserEntry.CommitChanges();

                //Cleanup
                entry.Close();
                oUserEntry.Close();
            }

            }
            catch (Exception oEx)
            {
                Label oLabel;
                oLabel = new Label();
                // Shows the stored path and account beside the message, so a failed bind can be
                // matched to the settings used.
                oLabel.Text = sPath + ", " + sUser + ", " + oEx.Message + "<br>";
                this.Controls.Add(oLabel);
            }

            // Runs after both success and failure so the table shows the current set of users.
            LoadValues();
        }

        private void LoadValues()
        {
            Microsoft.Win32.RegistryKey oKey;

            oKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\evlevik\\ADWebPart");

            if(oKey != null)
            {
                string sLDAPPath = "";
                string sUser = "";
                string sPass = "";

                try
                {
                    // A missing value makes GetValue return null and ToString throw, which hides
                    // the table and ends the load.
                    sLDAPPath = oKey.GetValue("Path").ToString();
                    sUser = oKey.GetValue("User").ToString();
                    sPass = oKey.GetValue("Pass").ToString();
                }
                catch
                {
                    m_kBottomTable.Visible = false;
                    oKey.Close();
                    return;
                }

                DataManager oManager;
                oManager = new DataManager();
                sPass = oManager.RepairValue(sPass);


                m_kADAccessAccount.Text = sUser;
                // The decrypted password fills both the password and confirmation boxes so the two
                // match for the compare validator.
                m_kADAccessPassword.Text = sPass;
                m_kConfirmPass.Text = sPass;

                string[] sSections;
                string sData;
                sSections = sLDAPPath.Split(new string[] { ", DC="}, StringSplitOptions.RemoveEmptyEntries);
                sData = "";

                for (int i = 1; i < sSections.Length; i++)
                {
                    if (i != 1)
                        sData += ".";
                    sData += sSections[i];
                }

                m_kADPath.Text = sData;

                oKey.Close();


                try
                {
                    string sFilter = "(&(objectCategory=person)(objectClass=user)(!userAccountControl:1.2.840.113556.1.4.803:=2))";
                    string[] sAtts;
                    DirectoryEntry oEntry;
                    DirectorySearcher oSearcher;
                    SearchResultCollection oResults;

                    string sName;
                    string sEMail;
                    string sCN;

                    sAtts = new string[] { "userPrincipalName", "cn", "mail" };
                    // This search binds with the stored account and decrypted password rather than
                    // anything typed on the page.
                    using (oEntry = new DirectoryEntry(sLDAPPath, sUser, sPass))
                    {

                    using (oSearcher = new DirectorySearcher(oEntry, sFilter, sAtts))
                    {
                        oSearcher.Sort = new SortOption("userPrincipalName", System.DirectoryServices.SortDirection.Descending);
                        oSearcher.PageSize = 1000;

                        using (oResults = oSearcher.FindAll())
                        {
                            // The row at index 0, from the markup, is kept while all later rows
                            // are dropped, so repeated loads do not pile up duplicate user rows;
                            // an empty table makes this index throw into the catch below.
                            TableRow oLastRow = m_kUserTable.Rows[0];
                            m_kUserTable.Rows.Clear();
                            m_kUserTable.Rows.Add(oLastRow);

                            foreach (SearchResult sr in oResults)
                            {
                                sCN = "";
                                sEMail = "";
                                sName = "";

                                try
                                {
                                    sCN = (string)sr.Properties["cn"][0];
                                }
                                catch
                                { }

                                try
                                {
                                    sName = sr.Properties["userPrincipalName"][0].ToString().Split('@')[0];
                                }
                                catch
                                { }

                                try
                                {
                                    sEMail = (string)sr.Properties["mail"][0];
                                }
                                catch
                                { }

                                TableRow oUserRow = new TableRow();
                                TableCell oUserCell = new TableCell();
                                oUserCell.Text = HttpUtility.HtmlEncode(sName);
                                oUserRow.Cells.Add(oUserCell);

                                oUserCell = new TableCell();
                                oUserCell.Text = HttpUtility.HtmlEncode(sCN);
                                oUserRow.Cells.Add(oUserCell);

                                oUserCell = new TableCell();
                                oUserCell.Text = HttpUtility.HtmlEncode(sEMail);
                                oUserRow.Cells.Add(oUserCell);

                                m_kUserTable.Rows.Add(oUserRow);
                            }
                        } 
                    } 

                    oEntry.Close();
                    }
                }
                catch(Exception oEx)
                {
                    m_kBottomTable.Visible = false;

                    Label oLabel = new Label();
                    oLabel.Text = oEx.Message;

                    this.Controls.Add(oLabel);
                }
            }
            else
                m_kBottomTable.Visible = false;
        }
    }
}
