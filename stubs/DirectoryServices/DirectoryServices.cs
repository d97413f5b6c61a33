// Stand-in for Windows' ADSI LDAP provider, which System.DirectoryServices wraps and which
// can't be had under Mono: the members that the web part calls, handing the LDAP work to
// Novell.Directory.Ldap, as Debian's Mono ships it.
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Text.RegularExpressions;
using Novell.Directory.Ldap;
using Novell.Directory.Ldap.Controls;

namespace System.DirectoryServices
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }

    public class SortOption
    {
        internal string m_sPropertyName;
        internal SortDirection m_eDirection;

        public SortOption(string sPropertyName, SortDirection eDirection)
        {
            m_sPropertyName = sPropertyName;
            m_eDirection = eDirection;
        }
    }

    public class PropertyValueCollection : List<object>
    {
        internal bool m_bChanged;

        public object Value
        {
            get { return Count == 0 ? null : Count == 1 ? this[0] : ToArray(); }
            // Only this setter marks the attribute for CommitChanges, so values put in with Add or
            // other List methods are not sent, unlike .NET, where any change to the collection is
            // committed; here null is also stored as an element and an array as one element, where
            // .NET clears on null and adds an array's items.
            set
            {
                Clear();
                Add(value);
                m_bChanged = true;
            }
        }
    }

    public class PropertyCollection
    {
        internal Dictionary<string, PropertyValueCollection> m_oValues =
            new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        // An attribute that the entry lacks gives an empty collection.
        public PropertyValueCollection this[string sName]
        {
            get
            {
                PropertyValueCollection oValues;
                if (!m_oValues.TryGetValue(sName, out oValues))
                {
                    m_oValues[sName] = oValues = new PropertyValueCollection();
                }
                return oValues;
            }
        }
    }

    public class DirectoryEntries
    {
        private DirectoryEntry m_oParent;

        internal DirectoryEntries(DirectoryEntry oParent)
        {
            m_oParent = oParent;
        }

        // The new entry is created on the server at its CommitChanges.
        public DirectoryEntry Add(string sName, string sSchemaClassName)
        {
            return m_oParent.CreateChild(sName, sSchemaClassName);
        }
    }

    public class DirectoryEntry : IDisposable
    {
        private const string m_kIntegerSyntax = "1.3.6.1.4.1.1466.115.121.1.27";

        private string m_sServer;
        internal string m_sDN;
        private string m_sUser;
        private string m_sPassword;
        private string m_sNewClass;
        private LdapConnection m_oConnection;
        private LdapSchema m_oSchema;
        private PropertyCollection m_oProperties;

        // "LDAP://server/DN" names its server; "LDAP://DN" takes it from the setting DirectoryServer.
        public DirectoryEntry(string sPath, string sUser, string sPassword)
        {
            m_sDN = sPath.Substring("LDAP://".Length);
            m_sServer = ConfigurationManager.AppSettings["DirectoryServer"];
            int iSlash = m_sDN.IndexOf('/');
            if (iSlash >= 0 && m_sDN.IndexOf('=') > iSlash)
            {
                m_sServer = m_sDN.Substring(0, iSlash);
                m_sDN = m_sDN.Substring(iSlash + 1);
            }
            m_sUser = sUser;
            m_sPassword = sPassword;
        }

        internal LdapConnection Connection
        {
            get
            {
                if (m_oConnection == null)
                {
                    m_oConnection = new LdapConnection();
                    m_oConnection.Connect(m_sServer, LdapConnection.DEFAULT_PORT);
                    m_oConnection.Bind(LdapConnection.Ldap_V3, m_sUser, m_sPassword);
                }
                return m_oConnection;
            }
        }

        public DirectoryEntries Children
        {
            // Offers only Add here; it cannot be enumerated or searched for existing children as
            // .NET's DirectoryEntries can.
            get { return new DirectoryEntries(this); }
        }

        // Read from the server, unless the entry is new and not yet committed.
        public PropertyCollection Properties
        {
            get
            {
                if (m_oProperties == null)
                {
                    m_oProperties = m_sNewClass != null ? new PropertyCollection() : Read(Connection.Read(m_sDN));
                }
                return m_oProperties;
            }
        }

        internal DirectoryEntry CreateChild(string sName, string sSchemaClassName)
        {
            DirectoryEntry oChild = new DirectoryEntry("LDAP://" + m_sServer + "/" + sName + "," + m_sDN, m_sUser, m_sPassword);
            oChild.m_sNewClass = sSchemaClassName;
            return oChild;
        }

        // Values typed by the directory's schema: an INTEGER is an int, the rest text.
        internal PropertyCollection Read(LdapEntry oEntry)
        {
            if (m_oSchema == null)
            {
                m_oSchema = Connection.FetchSchema(Connection.GetSchemaDN());
            }
            PropertyCollection oProperties = new PropertyCollection();
            foreach (LdapAttribute oAttribute in oEntry.getAttributeSet())
            {
                LdapAttributeSchema oType = m_oSchema.getAttributeSchema(oAttribute.Name);
                foreach (string sValue in oAttribute.StringValueArray)
                {
                    oProperties[oAttribute.Name].Add(oType != null && oType.SyntaxString == m_kIntegerSyntax ? (object)int.Parse(sValue) : sValue);
                }
            }
            return oProperties;
        }

        // Creates a new entry with its class and the values set, or replaces the values set.
        public void CommitChanges()
        {
            List<LdapModification> oChanges = new List<LdapModification>();
            LdapAttributeSet oAttributes = new LdapAttributeSet();
            if (m_sNewClass != null)
            {
                oAttributes.Add(new LdapAttribute("objectClass", m_sNewClass));
            }
            foreach (KeyValuePair<string, PropertyValueCollection> oPair in Properties.m_oValues)
            {
                if (oPair.Value.m_bChanged)
                {
                    LdapAttribute oAttribute = new LdapAttribute(oPair.Key, oPair.Value.ConvertAll(o => o.ToString()).ToArray());
                    oAttributes.Add(oAttribute);
                    oChanges.Add(new LdapModification(LdapModification.REPLACE, oAttribute));
                }
            }
            if (m_sNewClass != null)
            {
                Connection.Add(new LdapEntry(m_sDN, oAttributes));
                m_sNewClass = null;
            }
            else
            {
                Connection.Modify(m_sDN, oChanges.ToArray());
            }
            m_oProperties = null;
        }

        // SetPassword replaces unicodePwd with the password in double quotes, UTF-16LE.
        public object Invoke(string sMethodName, params object[] oArgs)
        {
            if (sMethodName != "SetPassword")
            {
                throw new NotSupportedException(sMethodName);
            }
            byte[] bPassword = Encoding.Unicode.GetBytes("\"" + oArgs[0] + "\"");
            sbyte[] sbPassword = new sbyte[bPassword.Length];
            Buffer.BlockCopy(bPassword, 0, sbPassword, 0, bPassword.Length);
            Connection.Modify(m_sDN, new LdapModification(LdapModification.REPLACE, new LdapAttribute("unicodePwd", sbPassword)));
            return null;
        }

        public void Close()
        {
            if (m_oConnection != null)
            {
                m_oConnection.Disconnect();
                m_oConnection = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class DirectorySearcher : IDisposable
    {
        private DirectoryEntry m_oRoot;
        private string m_sFilter;
        private string[] m_sProperties;

        public DirectorySearcher(DirectoryEntry oRoot, string sFilter, string[] sPropertiesToLoad)
        {
            m_oRoot = oRoot;
            m_sFilter = sFilter;
            m_sProperties = sPropertiesToLoad;
        }

        public SortOption Sort { get; set; }

        // Not sent: the search goes unpaged; Samba answers it with every entry, where AD would stop at its MaxPageSize.
        public int PageSize { get; set; }

        // Searches the subtree; the server sorts. ADSI's "(!attr:rule:=value)" goes on as "(!(attr:rule:=value))".
        public SearchResultCollection FindAll()
        {
            LdapSearchConstraints oConstraints = m_oRoot.Connection.SearchConstraints;
            if (Sort != null)
            {
                oConstraints.setControls(new LdapSortControl(new LdapSortKey(Sort.m_sPropertyName, Sort.m_eDirection == SortDirection.Descending), true));
            }
            string sFilter = Regex.Replace(m_sFilter, @"\(!([^()]+)\)", "(!($1))");
            LdapSearchResults oResults = m_oRoot.Connection.Search(m_oRoot.m_sDN, LdapConnection.SCOPE_SUB, sFilter, m_sProperties, false, oConstraints);
            SearchResultCollection oCollection = new SearchResultCollection();
            while (oResults.hasMore())
            {
                try
                {
                    oCollection.Add(new SearchResult(m_oRoot.Read(oResults.next())));
                }
                catch (LdapReferralException)
                { }
            }
            return oCollection;
        }

        public void Dispose()
        { }
    }

    public class SearchResultCollection : List<SearchResult>, IDisposable
    {
        public void Dispose()
        { }
    }

    public class SearchResult
    {
        internal SearchResult(PropertyCollection oProperties)
        {
            Properties = oProperties;
        }

        public PropertyCollection Properties { get; private set; }
    }
}
