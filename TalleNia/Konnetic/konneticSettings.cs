/*
 * Typed DataSet whose tables form a tree: msrp and sip sit at the top, most tables hang under sip,
 * and add rows hang under five of sip's child tables. Every table derives from konneticDataTable,
 * whose constructor makes the hidden int columns that tie a row to its parent. A table that others
 * point to gets an auto-incremented id column, and a child gets one nullable column per parent,
 * named after that parent's id. sipChildDataTable adds the sip_Id column property shared by the
 * tables under sip, and every column property looks its column up by name on each call.
 */
namespace TalleNia.Konnetic {
    
    
    public partial class konneticSettings : global::System.Data.DataSet {
        
        /// <summary>
        /// One field per typed table. The field's type decides the table name and which hidden id
        /// columns its rows carry: tablelicense rows get msrp_Id and sip_Id, while tablemsrp rows
        /// get only msrp_Id.
        /// </summary>
        private msrpDataTable tablemsrp;
        private licenseDataTable tablelicense;
        private maximumChunkSizeDataTable tablemaximumChunkSize;
        private successReportFrequencyDataTable tablesuccessReportFrequency;
        private sipDataTable tablesip;
        private defaultUserSipAddressDataTable tabledefaultUserSipAddress;
        private defaultTransportProtocolDataTable tabledefaultTransportProtocol;
        private defaultMaxForwardsDataTable tabledefaultMaxForwards;
        private userAgentDataTable tableuserAgent;
        private callIdHostTextDataTable tablecallIdHostText;
        private userContactsDataTable tableuserContacts;
        private addDataTable tableadd;
        private sipProxyServersDataTable tablesipProxyServers;
        private secureSipProxyServersDataTable tablesecureSipProxyServers;
        private elementTypeDataTable tableelementType;
        private supportedContentTypesDataTable tablesupportedContentTypes;
        private timersDataTable tabletimers;
        private supportedMethodsDataTable tablesupportedMethods;
        private supportedSchemeDataTable tablesupportedScheme;
        private supportedExtensionsDataTable tablesupportedExtensions;
        private supportedLanguagesDataTable tablesupportedLanguages;
        private supportedEncodingsDataTable tablesupportedEncodings;
        private requiredExtensionsDataTable tablerequiredExtensions;
        private messageLimitsDataTable tablemessageLimits;
        private transportLayerDataTable tabletransportLayer;
        
        /// <summary>
        /// One field per parent-child link, named parent_child. Each name pairs a table that owns
        /// an id column with a table that lists that id among its parent columns, e.g. sip (sip_Id)
        /// with license, or timers (timers_Id) with add. add appears in five links because it has
        /// five parent columns.
        /// </summary>
        private global::System.Data.DataRelation relationmsrp_license;
        private global::System.Data.DataRelation relationsip_license;
        private global::System.Data.DataRelation relationmsrp_maximumChunkSize;
        private global::System.Data.DataRelation relationmsrp_successReportFrequency;
        private global::System.Data.DataRelation relationsip_defaultUserSipAddress;
        private global::System.Data.DataRelation relationsip_defaultTransportProtocol;
        private global::System.Data.DataRelation relationsip_defaultMaxForwards;
        private global::System.Data.DataRelation relationsip_userAgent;
        private global::System.Data.DataRelation relationsip_callIdHostText;
        private global::System.Data.DataRelation relationsip_userContacts;
        private global::System.Data.DataRelation relationuserContacts_add;
        private global::System.Data.DataRelation relationsipProxyServers_add;
        private global::System.Data.DataRelation relationsecureSipProxyServers_add;
        private global::System.Data.DataRelation relationsupportedContentTypes_add;
        private global::System.Data.DataRelation relationtimers_add;
        private global::System.Data.DataRelation relationsip_sipProxyServers;
        private global::System.Data.DataRelation relationsip_secureSipProxyServers;
        private global::System.Data.DataRelation relationsip_elementType;
        private global::System.Data.DataRelation relationsip_supportedContentTypes;
        private global::System.Data.DataRelation relationsip_timers;
        private global::System.Data.DataRelation relationsip_supportedMethods;
        private global::System.Data.DataRelation relationsip_supportedScheme;
        private global::System.Data.DataRelation relationsip_supportedExtensions;
        private global::System.Data.DataRelation relationsip_supportedLanguages;
        private global::System.Data.DataRelation relationsip_supportedEncodings;
        private global::System.Data.DataRelation relationsip_requiredExtensions;
        private global::System.Data.DataRelation relationsip_messageLimits;
        private global::System.Data.DataRelation relationsip_transportLayer;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public konneticSettings() {
            // InitClass runs between BeginInit and EndInit, so whatever it sets up counts as one
            // initialization of the DataSet.
            this.BeginInit();
            this.InitClass();
            this.EndInit();
        }
        
        // Base of the typed tables. keyName: the table's own id, which its nested child rows point to
        // (null where it has no children); parentKeyNames: the ids of its parent rows. Neither goes into the XML.
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public abstract class konneticDataTable : global::System.Data.DataTable {
            
            /// <summary>
            /// Column order is fixed: the key column, if any, comes first, then the parent columns
            /// in the order given. For license, keyName is null and the parents are {msrp_Id,
            /// sip_Id}, giving column 0 = msrp_Id and 1 = sip_Id; for userContacts, 0 =
            /// userContacts_Id and 1 = sip_Id. Passing the same name twice, or a parent name equal
            /// to keyName, makes Columns.Add throw a DuplicateNameException.
            /// </summary>
            protected konneticDataTable(string tableName, string keyName, params string[] parentKeyNames) {
                this.TableName = tableName;
                // With a null keyName no id column is made, so that table's rows have no value for
                // child rows to reference. msrp and sip pass a key and no parent names, so the
                // params array is empty and the loop below adds nothing.
                if ((keyName != null)) {
                    global::System.Data.DataColumn key = new global::System.Data.DataColumn(keyName, typeof(int), null, global::System.Data.MappingType.Hidden);
                    // AutoIncrement uses the default seed 0 and step 1, so rows are numbered 0, 1,
                    // 2 as they are added and callers never set the id. AllowDBNull false and
                    // Unique true make each row's id present and distinct.
                    key.AutoIncrement = true;
                    key.AllowDBNull = false;
                    key.Unique = true;
                    base.Columns.Add(key);
                }
                // Parent columns are int, keep the default AllowDBNull and have no default value,
                // so they hold DBNull until set. An add row with only timers_Id set to 2 is tied
                // to the timers row whose id is 2 and to nothing else.
                foreach (string parentKeyName in parentKeyNames) {
                    base.Columns.Add(new global::System.Data.DataColumn(parentKeyName, typeof(int), null, global::System.Data.MappingType.Hidden));
                }
            }
            
            /// <summary>
            /// Builds a shell from an existing table: it copies table-level settings and adds no
            /// columns, so the by-name column properties return null until columns exist. The
            /// source table must belong to a DataSet, because its DataSet's settings are read
            /// below.
            /// </summary>
            protected konneticDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                // CaseSensitive, Locale and Namespace are copied only where the source differs
                // from its DataSet, so a table that just follows its DataSet's value keeps
                // following it here.
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                // Locales are compared by name, so two separate culture objects for the same
                // culture count as equal and nothing is copied.
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                // Prefix and MinimumCapacity are copied as they are, with no comparison.
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }
            
            // The column properties look their columns up by name, so after a merge there is nothing to rebind.
            internal void InitVars() {
            }
        }
        
        // The tables nested in sip.
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public abstract class sipChildDataTable : konneticDataTable {
            
            /// <summary>
            /// Passes its arguments through unchanged. Every subclass includes sip_Id among its
            /// parent names, and sip_IdColumn relies on that column existing.
            /// </summary>
            protected sipChildDataTable(string tableName, string keyName, params string[] parentKeyNames) : 
                    base(tableName, keyName, parentKeyNames) {
            }
            
            /// <summary>
            /// No sip_Id column is made on this path, so sip_IdColumn returns null on a table built
            /// here.
            /// </summary>
            protected sipChildDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
            
            /// <summary>
            /// The string indexer of the column collection returns null when no column has that
            /// name, rather than throwing.
            /// </summary>
            public global::System.Data.DataColumn sip_IdColumn {
                get {
                    return base.Columns["sip_Id"];
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class msrpDataTable : konneticDataTable {
            
            /// <summary>
            /// A top-level table: it owns msrp_Id and has no parent columns, so msrp_Id is its only
            /// column, at index 0, and its first row gets id 0.
            /// </summary>
            public msrpDataTable() : 
                    base("msrp", "msrp_Id") {
            }
            
            internal msrpDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
            
            /// <summary>
            /// Rows in license, maximumChunkSize and successReportFrequency store this id in their
            /// own msrp_Id column to name their msrp row.
            /// </summary>
            public global::System.Data.DataColumn msrp_IdColumn {
                get {
                    return base.Columns["msrp_Id"];
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class licenseDataTable : sipChildDataTable {
            
            /// <summary>
            /// Has no key of its own and two parent columns, so a license row can sit under msrp,
            /// under sip, or have both columns DBNull. It is the only table under sip that also
            /// takes an msrp parent.
            /// </summary>
            public licenseDataTable() : 
                    base("license", null, "msrp_Id", "sip_Id") {
            }
            
            internal licenseDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
            
            /// <summary>
            /// Defined here because sipChildDataTable supplies only sip_IdColumn. On a table built
            /// by the public constructor, the two properties return columns 0 and 1.
            /// </summary>
            public global::System.Data.DataColumn msrp_IdColumn {
                get {
                    return base.Columns["msrp_Id"];
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class maximumChunkSizeDataTable : konneticDataTable {
            
            /// <summary>
            /// Derives from konneticDataTable rather than sipChildDataTable because its one parent
            /// column is msrp_Id, so it has no sip_IdColumn property.
            /// </summary>
            public maximumChunkSizeDataTable() : 
                    base("maximumChunkSize", null, "msrp_Id") {
            }
            
            internal maximumChunkSizeDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
            
            /// <summary>
            /// Returns column 0, which is the table's only column after the public constructor.
            /// </summary>
            public global::System.Data.DataColumn msrp_IdColumn {
                get {
                    return base.Columns["msrp_Id"];
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class successReportFrequencyDataTable : konneticDataTable {
            
            /// <summary>
            /// Built the same way as maximumChunkSize: one nullable msrp_Id column and no key, so
            /// no other table can point at its rows.
            /// </summary>
            public successReportFrequencyDataTable() : 
                    base("successReportFrequency", null, "msrp_Id") {
            }
            
            internal successReportFrequencyDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
            
            public global::System.Data.DataColumn msrp_IdColumn {
                get {
                    return base.Columns["msrp_Id"];
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class sipDataTable : konneticDataTable {
            
            /// <summary>
            /// The other top-level table. Its auto-incremented sip_Id is the value that every
            /// sipChildDataTable row stores in its own sip_Id column.
            /// </summary>
            public sipDataTable() : 
                    base("sip", "sip_Id") {
            }
            
            internal sipDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
            
            /// <summary>
            /// Declared here because sip is not a sipChildDataTable. On this table it returns the
            /// unique key column, while on the child tables the property of the same name returns a
            /// nullable parent column.
            /// </summary>
            public global::System.Data.DataColumn sip_IdColumn {
                get {
                    return base.Columns["sip_Id"];
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class defaultUserSipAddressDataTable : sipChildDataTable {
            
            /// <summary>
            /// Its only column is a nullable sip_Id. With no key, these rows are leaves that
            /// nothing else links to.
            /// </summary>
            public defaultUserSipAddressDataTable() : 
                    base("defaultUserSipAddress", null, "sip_Id") {
            }
            
            internal defaultUserSipAddressDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class defaultTransportProtocolDataTable : sipChildDataTable {
            
            /// <summary>
            /// A leaf under sip built like defaultUserSipAddress. A row whose sip_Id is DBNull is
            /// attached to no sip row.
            /// </summary>
            public defaultTransportProtocolDataTable() : 
                    base("defaultTransportProtocol", null, "sip_Id") {
            }
            
            internal defaultTransportProtocolDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class defaultMaxForwardsDataTable : sipChildDataTable {
            
            /// <summary>
            /// A leaf under sip. Several rows may share one sip_Id value, because the parent column
            /// has no Unique setting.
            /// </summary>
            public defaultMaxForwardsDataTable() : 
                    base("defaultMaxForwards", null, "sip_Id") {
            }
            
            internal defaultMaxForwardsDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class userAgentDataTable : sipChildDataTable {
            
            public userAgentDataTable() : 
                    base("userAgent", null, "sip_Id") {
            }
            
            internal userAgentDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class callIdHostTextDataTable : sipChildDataTable {
            
            public callIdHostTextDataTable() : 
                    base("callIdHostText", null, "sip_Id") {
            }
            
            internal callIdHostTextDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class userContactsDataTable : sipChildDataTable {
            
            /// <summary>
            /// Both a child and a parent: sip_Id at index 1 ties it under sip, and its own
            /// auto-incremented userContacts_Id at index 0 is what add rows store in their
            /// userContacts_Id column.
            /// </summary>
            public userContactsDataTable() : 
                    base("userContacts", "userContacts_Id", "sip_Id") {
            }
            
            internal userContactsDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
            
            /// <summary>
            /// Has the same name as add's first parent column, so one id value appears under one
            /// name in both tables.
            /// </summary>
            public global::System.Data.DataColumn userContacts_IdColumn {
                get {
                    return base.Columns["userContacts_Id"];
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class addDataTable : konneticDataTable {
            
            /// <summary>
            /// The only table with five parents. Its columns, in order, are userContacts_Id,
            /// sipProxyServers_Id, secureSipProxyServers_Id, supportedContentTypes_Id and
            /// timers_Id, all nullable. It derives from konneticDataTable, so it has no sip_Id
            /// column of its own and reaches sip only through one of those parents.
            /// </summary>
            public addDataTable() : 
                    base("add", null, "userContacts_Id", "sipProxyServers_Id", "secureSipProxyServers_Id", "supportedContentTypes_Id", "timers_Id") {
            }
            
            internal addDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
            
            /// <summary>
            /// Each of the five properties returns one parent column by name, and each name matches
            /// the key column of the table it refers to.
            /// </summary>
            public global::System.Data.DataColumn userContacts_IdColumn {
                get {
                    return base.Columns["userContacts_Id"];
                }
            }
            
            public global::System.Data.DataColumn sipProxyServers_IdColumn {
                get {
                    return base.Columns["sipProxyServers_Id"];
                }
            }
            
            public global::System.Data.DataColumn secureSipProxyServers_IdColumn {
                get {
                    return base.Columns["secureSipProxyServers_Id"];
                }
            }
            
            public global::System.Data.DataColumn supportedContentTypes_IdColumn {
                get {
                    return base.Columns["supportedContentTypes_Id"];
                }
            }
            
            public global::System.Data.DataColumn timers_IdColumn {
                get {
                    return base.Columns["timers_Id"];
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class sipProxyServersDataTable : sipChildDataTable {
            
            /// <summary>
            /// Same shape as userContacts: its own id at index 0 and sip_Id at index 1. add rows
            /// reference it through sipProxyServers_Id.
            /// </summary>
            public sipProxyServersDataTable() : 
                    base("sipProxyServers", "sipProxyServers_Id", "sip_Id") {
            }
            
            internal sipProxyServersDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
            
            public global::System.Data.DataColumn sipProxyServers_IdColumn {
                get {
                    return base.Columns["sipProxyServers_Id"];
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class secureSipProxyServersDataTable : sipChildDataTable {
            
            /// <summary>
            /// A separate table from sipProxyServers with its own id sequence, so
            /// sipProxyServers_Id 0 and secureSipProxyServers_Id 0 are different rows, and add
            /// keeps separate columns for them.
            /// </summary>
            public secureSipProxyServersDataTable() : 
                    base("secureSipProxyServers", "secureSipProxyServers_Id", "sip_Id") {
            }
            
            internal secureSipProxyServersDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
            
            public global::System.Data.DataColumn secureSipProxyServers_IdColumn {
                get {
                    return base.Columns["secureSipProxyServers_Id"];
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class elementTypeDataTable : sipChildDataTable {
            
            /// <summary>
            /// A leaf under sip with a single nullable sip_Id column.
            /// </summary>
            public elementTypeDataTable() : 
                    base("elementType", null, "sip_Id") {
            }
            
            internal elementTypeDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class supportedContentTypesDataTable : sipChildDataTable {
            
            /// <summary>
            /// A parent of add as well as a child of sip. Its id starts at 0 and counts up
            /// independently of the other id sequences.
            /// </summary>
            public supportedContentTypesDataTable() : 
                    base("supportedContentTypes", "supportedContentTypes_Id", "sip_Id") {
            }
            
            internal supportedContentTypesDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
            
            public global::System.Data.DataColumn supportedContentTypes_IdColumn {
                get {
                    return base.Columns["supportedContentTypes_Id"];
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class timersDataTable : sipChildDataTable {
            
            /// <summary>
            /// The last of the five add parents: its own timers_Id at index 0 and sip_Id at index
            /// 1.
            /// </summary>
            public timersDataTable() : 
                    base("timers", "timers_Id", "sip_Id") {
            }
            
            internal timersDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
            
            /// <summary>
            /// Returns index 0 on a table built by the public constructor.
            /// </summary>
            public global::System.Data.DataColumn timers_IdColumn {
                get {
                    return base.Columns["timers_Id"];
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class supportedMethodsDataTable : sipChildDataTable {
            
            /// <summary>
            /// This leaf and the ones that follow differ only in table name; each holds one
            /// nullable sip_Id column.
            /// </summary>
            public supportedMethodsDataTable() : 
                    base("supportedMethods", null, "sip_Id") {
            }
            
            internal supportedMethodsDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class supportedSchemeDataTable : sipChildDataTable {
            
            public supportedSchemeDataTable() : 
                    base("supportedScheme", null, "sip_Id") {
            }
            
            internal supportedSchemeDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class supportedExtensionsDataTable : sipChildDataTable {
            
            public supportedExtensionsDataTable() : 
                    base("supportedExtensions", null, "sip_Id") {
            }
            
            internal supportedExtensionsDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class supportedLanguagesDataTable : sipChildDataTable {
            
            /// <summary>
            /// A leaf under sip. Its rows have no key, so they can only be found by filtering on
            /// sip_Id.
            /// </summary>
            public supportedLanguagesDataTable() : 
                    base("supportedLanguages", null, "sip_Id") {
            }
            
            internal supportedLanguagesDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class supportedEncodingsDataTable : sipChildDataTable {
            
            public supportedEncodingsDataTable() : 
                    base("supportedEncodings", null, "sip_Id") {
            }
            
            internal supportedEncodingsDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class requiredExtensionsDataTable : sipChildDataTable {
            
            public requiredExtensionsDataTable() : 
                    base("requiredExtensions", null, "sip_Id") {
            }
            
            internal requiredExtensionsDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class messageLimitsDataTable : sipChildDataTable {
            
            /// <summary>
            /// A leaf under sip with the same single-column layout.
            /// </summary>
            public messageLimitsDataTable() : 
                    base("messageLimits", null, "sip_Id") {
            }
            
            internal messageLimitsDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        public partial class transportLayerDataTable : sipChildDataTable {
            
            /// <summary>
            /// The last leaf under sip. Its rows, like those of every other leaf, are linked only
            /// by the value in sip_Id.
            /// </summary>
            public transportLayerDataTable() : 
                    base("transportLayer", null, "sip_Id") {
            }
            
            /// <summary>
            /// Like every copy constructor here, this adds no columns, so a table built this way
            /// has neither a key nor sip_Id until columns are added to it.
            /// </summary>
            internal transportLayerDataTable(global::System.Data.DataTable table) : 
                    base(table) {
            }
        }
    }
}
