namespace TalleNia.Konnetic
{
	/// <summary>
	///Represents a strongly typed in-memory cache of data.
	///</summary>
	public partial class konneticSettings : global::System.Data.DataSet {
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		private void InitClass() {
			this.DataSetName = "konneticSettings";
			this.Prefix = "";
			this.Locale = new global::System.Globalization.CultureInfo("en-US");
			this.EnforceConstraints = true;
			this.SchemaSerializationMode = global::System.Data.SchemaSerializationMode.IncludeSchema;
			this.tablemsrp = new msrpDataTable();
			base.Tables.Add(this.tablemsrp);
			this.tablelicense = new licenseDataTable();
			base.Tables.Add(this.tablelicense);
			this.tablemaximumChunkSize = new maximumChunkSizeDataTable();
			base.Tables.Add(this.tablemaximumChunkSize);
			this.tablesuccessReportFrequency = new successReportFrequencyDataTable();
			base.Tables.Add(this.tablesuccessReportFrequency);
			this.tablesip = new sipDataTable();
			base.Tables.Add(this.tablesip);
			this.tabledefaultUserSipAddress = new defaultUserSipAddressDataTable();
			base.Tables.Add(this.tabledefaultUserSipAddress);
			this.tabledefaultTransportProtocol = new defaultTransportProtocolDataTable();
			base.Tables.Add(this.tabledefaultTransportProtocol);
			this.tabledefaultMaxForwards = new defaultMaxForwardsDataTable();
			base.Tables.Add(this.tabledefaultMaxForwards);
			this.tableuserAgent = new userAgentDataTable();
			base.Tables.Add(this.tableuserAgent);
			this.tablecallIdHostText = new callIdHostTextDataTable();
			base.Tables.Add(this.tablecallIdHostText);
			this.tableuserContacts = new userContactsDataTable();
			base.Tables.Add(this.tableuserContacts);
			this.tableadd = new addDataTable();
			base.Tables.Add(this.tableadd);
			this.tablesipProxyServers = new sipProxyServersDataTable();
			base.Tables.Add(this.tablesipProxyServers);
			this.tablesecureSipProxyServers = new secureSipProxyServersDataTable();
			base.Tables.Add(this.tablesecureSipProxyServers);
			this.tableelementType = new elementTypeDataTable();
			base.Tables.Add(this.tableelementType);
			this.tablesupportedContentTypes = new supportedContentTypesDataTable();
			base.Tables.Add(this.tablesupportedContentTypes);
			this.tabletimers = new timersDataTable();
			base.Tables.Add(this.tabletimers);
			this.tablesupportedMethods = new supportedMethodsDataTable();
			base.Tables.Add(this.tablesupportedMethods);
			this.tablesupportedScheme = new supportedSchemeDataTable();
			base.Tables.Add(this.tablesupportedScheme);
			this.tablesupportedExtensions = new supportedExtensionsDataTable();
			base.Tables.Add(this.tablesupportedExtensions);
			this.tablesupportedLanguages = new supportedLanguagesDataTable();
			base.Tables.Add(this.tablesupportedLanguages);
			this.tablesupportedEncodings = new supportedEncodingsDataTable();
			base.Tables.Add(this.tablesupportedEncodings);
			this.tablerequiredExtensions = new requiredExtensionsDataTable();
			base.Tables.Add(this.tablerequiredExtensions);
			this.tablemessageLimits = new messageLimitsDataTable();
			base.Tables.Add(this.tablemessageLimits);
			this.tabletransportLayer = new transportLayerDataTable();
			base.Tables.Add(this.tabletransportLayer);
			global::System.Data.ForeignKeyConstraint fkc;
			fkc = new global::System.Data.ForeignKeyConstraint("msrp_license", new global::System.Data.DataColumn[] {
						this.tablemsrp.msrp_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablelicense.msrp_IdColumn});
			this.tablelicense.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;

			fkc = new global::System.Data.ForeignKeyConstraint("sip_license", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablelicense.sip_IdColumn});
			this.tablelicense.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("msrp_maximumChunkSize", new global::System.Data.DataColumn[] {
						this.tablemsrp.msrp_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablemaximumChunkSize.msrp_IdColumn});
			this.tablemaximumChunkSize.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;

			fkc = new global::System.Data.ForeignKeyConstraint("msrp_successReportFrequency", new global::System.Data.DataColumn[] {
						this.tablemsrp.msrp_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesuccessReportFrequency.msrp_IdColumn});
			this.tablesuccessReportFrequency.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;

			fkc = new global::System.Data.ForeignKeyConstraint("sip_defaultUserSipAddress", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tabledefaultUserSipAddress.sip_IdColumn});
			this.tabledefaultUserSipAddress.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_defaultTransportProtocol", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tabledefaultTransportProtocol.sip_IdColumn});
			this.tabledefaultTransportProtocol.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_defaultMaxForwards", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tabledefaultMaxForwards.sip_IdColumn});
			this.tabledefaultMaxForwards.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_userAgent", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableuserAgent.sip_IdColumn});
			this.tableuserAgent.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_callIdHostText", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablecallIdHostText.sip_IdColumn});
			this.tablecallIdHostText.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_userContacts", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableuserContacts.sip_IdColumn});
			this.tableuserContacts.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("userContacts_add", new global::System.Data.DataColumn[] {
						this.tableuserContacts.userContacts_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableadd.userContacts_IdColumn});
			this.tableadd.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sipProxyServers_add", new global::System.Data.DataColumn[] {
						this.tablesipProxyServers.sipProxyServers_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableadd.sipProxyServers_IdColumn});
			this.tableadd.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("secureSipProxyServers_add", new global::System.Data.DataColumn[] {
						this.tablesecureSipProxyServers.secureSipProxyServers_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableadd.secureSipProxyServers_IdColumn});
			this.tableadd.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("supportedContentTypes_add", new global::System.Data.DataColumn[] {
						this.tablesupportedContentTypes.supportedContentTypes_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableadd.supportedContentTypes_IdColumn});
			this.tableadd.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("timers_add", new global::System.Data.DataColumn[] {
						this.tabletimers.timers_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableadd.timers_IdColumn});
			this.tableadd.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_sipProxyServers", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesipProxyServers.sip_IdColumn});
			this.tablesipProxyServers.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_secureSipProxyServers", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesecureSipProxyServers.sip_IdColumn});
			this.tablesecureSipProxyServers.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_elementType", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableelementType.sip_IdColumn});
			this.tableelementType.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_supportedContentTypes", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesupportedContentTypes.sip_IdColumn});
			this.tablesupportedContentTypes.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_timers", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tabletimers.sip_IdColumn});
			this.tabletimers.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_supportedMethods", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesupportedMethods.sip_IdColumn});
			this.tablesupportedMethods.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_supportedScheme", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesupportedScheme.sip_IdColumn});
			this.tablesupportedScheme.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_supportedExtensions", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesupportedExtensions.sip_IdColumn});
			this.tablesupportedExtensions.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_supportedLanguages", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesupportedLanguages.sip_IdColumn});
			this.tablesupportedLanguages.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_supportedEncodings", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesupportedEncodings.sip_IdColumn});
			this.tablesupportedEncodings.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_requiredExtensions", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablerequiredExtensions.sip_IdColumn});
			this.tablerequiredExtensions.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_messageLimits", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablemessageLimits.sip_IdColumn});
			this.tablemessageLimits.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			fkc = new global::System.Data.ForeignKeyConstraint("sip_transportLayer", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tabletransportLayer.sip_IdColumn});
			this.tabletransportLayer.Constraints.Add(fkc);
			fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
			fkc.DeleteRule = global::System.Data.Rule.Cascade;
			fkc.UpdateRule = global::System.Data.Rule.Cascade;
			this.relationmsrp_license = new global::System.Data.DataRelation("msrp_license", new global::System.Data.DataColumn[] {
						this.tablemsrp.msrp_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablelicense.msrp_IdColumn}, false);
			this.relationmsrp_license.Nested = true;
			this.Relations.Add(this.relationmsrp_license);
			this.relationsip_license = new global::System.Data.DataRelation("sip_license", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablelicense.sip_IdColumn}, false);
			this.relationsip_license.Nested = true;
			this.Relations.Add(this.relationsip_license);
			this.relationmsrp_maximumChunkSize = new global::System.Data.DataRelation("msrp_maximumChunkSize", new global::System.Data.DataColumn[] {
						this.tablemsrp.msrp_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablemaximumChunkSize.msrp_IdColumn}, false);
			this.relationmsrp_maximumChunkSize.Nested = true;
			this.Relations.Add(this.relationmsrp_maximumChunkSize);
			this.relationmsrp_successReportFrequency = new global::System.Data.DataRelation("msrp_successReportFrequency", new global::System.Data.DataColumn[] {
						this.tablemsrp.msrp_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesuccessReportFrequency.msrp_IdColumn}, false);
			this.relationmsrp_successReportFrequency.Nested = true;
			this.Relations.Add(this.relationmsrp_successReportFrequency);
			this.relationsip_defaultUserSipAddress = new global::System.Data.DataRelation("sip_defaultUserSipAddress", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tabledefaultUserSipAddress.sip_IdColumn}, false);
			this.relationsip_defaultUserSipAddress.Nested = true;
			this.Relations.Add(this.relationsip_defaultUserSipAddress);
			this.relationsip_defaultTransportProtocol = new global::System.Data.DataRelation("sip_defaultTransportProtocol", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tabledefaultTransportProtocol.sip_IdColumn}, false);
			this.relationsip_defaultTransportProtocol.Nested = true;
			this.Relations.Add(this.relationsip_defaultTransportProtocol);
			this.relationsip_defaultMaxForwards = new global::System.Data.DataRelation("sip_defaultMaxForwards", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tabledefaultMaxForwards.sip_IdColumn}, false);
			this.relationsip_defaultMaxForwards.Nested = true;
			this.Relations.Add(this.relationsip_defaultMaxForwards);
			this.relationsip_userAgent = new global::System.Data.DataRelation("sip_userAgent", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableuserAgent.sip_IdColumn}, false);
			this.relationsip_userAgent.Nested = true;
			this.Relations.Add(this.relationsip_userAgent);
			this.relationsip_callIdHostText = new global::System.Data.DataRelation("sip_callIdHostText", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablecallIdHostText.sip_IdColumn}, false);
			this.relationsip_callIdHostText.Nested = true;
			this.Relations.Add(this.relationsip_callIdHostText);
			this.relationsip_userContacts = new global::System.Data.DataRelation("sip_userContacts", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableuserContacts.sip_IdColumn}, false);
			this.relationsip_userContacts.Nested = true;
			this.Relations.Add(this.relationsip_userContacts);
			this.relationuserContacts_add = new global::System.Data.DataRelation("userContacts_add", new global::System.Data.DataColumn[] {
						this.tableuserContacts.userContacts_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableadd.userContacts_IdColumn}, false);
			this.relationuserContacts_add.Nested = true;
			this.Relations.Add(this.relationuserContacts_add);
			this.relationsipProxyServers_add = new global::System.Data.DataRelation("sipProxyServers_add", new global::System.Data.DataColumn[] {
						this.tablesipProxyServers.sipProxyServers_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableadd.sipProxyServers_IdColumn}, false);
			this.relationsipProxyServers_add.Nested = true;
			this.Relations.Add(this.relationsipProxyServers_add);
			this.relationsecureSipProxyServers_add = new global::System.Data.DataRelation("secureSipProxyServers_add", new global::System.Data.DataColumn[] {
						this.tablesecureSipProxyServers.secureSipProxyServers_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableadd.secureSipProxyServers_IdColumn}, false);
			this.relationsecureSipProxyServers_add.Nested = true;
			this.Relations.Add(this.relationsecureSipProxyServers_add);
			this.relationsupportedContentTypes_add = new global::System.Data.DataRelation("supportedContentTypes_add", new global::System.Data.DataColumn[] {
						this.tablesupportedContentTypes.supportedContentTypes_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableadd.supportedContentTypes_IdColumn}, false);
			this.relationsupportedContentTypes_add.Nested = true;
			this.Relations.Add(this.relationsupportedContentTypes_add);
			this.relationtimers_add = new global::System.Data.DataRelation("timers_add", new global::System.Data.DataColumn[] {
						this.tabletimers.timers_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableadd.timers_IdColumn}, false);
			this.relationtimers_add.Nested = true;
			this.Relations.Add(this.relationtimers_add);
			this.relationsip_sipProxyServers = new global::System.Data.DataRelation("sip_sipProxyServers", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesipProxyServers.sip_IdColumn}, false);
			this.relationsip_sipProxyServers.Nested = true;
			this.Relations.Add(this.relationsip_sipProxyServers);
			this.relationsip_secureSipProxyServers = new global::System.Data.DataRelation("sip_secureSipProxyServers", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesecureSipProxyServers.sip_IdColumn}, false);
			this.relationsip_secureSipProxyServers.Nested = true;
			this.Relations.Add(this.relationsip_secureSipProxyServers);
			this.relationsip_elementType = new global::System.Data.DataRelation("sip_elementType", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tableelementType.sip_IdColumn}, false);
			this.relationsip_elementType.Nested = true;
			this.Relations.Add(this.relationsip_elementType);
			this.relationsip_supportedContentTypes = new global::System.Data.DataRelation("sip_supportedContentTypes", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesupportedContentTypes.sip_IdColumn}, false);
			this.relationsip_supportedContentTypes.Nested = true;
			this.Relations.Add(this.relationsip_supportedContentTypes);
			this.relationsip_timers = new global::System.Data.DataRelation("sip_timers", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tabletimers.sip_IdColumn}, false);
			this.relationsip_timers.Nested = true;
			this.Relations.Add(this.relationsip_timers);
			this.relationsip_supportedMethods = new global::System.Data.DataRelation("sip_supportedMethods", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesupportedMethods.sip_IdColumn}, false);
			this.relationsip_supportedMethods.Nested = true;
			this.Relations.Add(this.relationsip_supportedMethods);
			this.relationsip_supportedScheme = new global::System.Data.DataRelation("sip_supportedScheme", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesupportedScheme.sip_IdColumn}, false);
			this.relationsip_supportedScheme.Nested = true;
			this.Relations.Add(this.relationsip_supportedScheme);
			this.relationsip_supportedExtensions = new global::System.Data.DataRelation("sip_supportedExtensions", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesupportedExtensions.sip_IdColumn}, false);
			this.relationsip_supportedExtensions.Nested = true;
			this.Relations.Add(this.relationsip_supportedExtensions);
			this.relationsip_supportedLanguages = new global::System.Data.DataRelation("sip_supportedLanguages", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesupportedLanguages.sip_IdColumn}, false);
			this.relationsip_supportedLanguages.Nested = true;
			this.Relations.Add(this.relationsip_supportedLanguages);
			this.relationsip_supportedEncodings = new global::System.Data.DataRelation("sip_supportedEncodings", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablesupportedEncodings.sip_IdColumn}, false);
			this.relationsip_supportedEncodings.Nested = true;
			this.Relations.Add(this.relationsip_supportedEncodings);
			this.relationsip_requiredExtensions = new global::System.Data.DataRelation("sip_requiredExtensions", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablerequiredExtensions.sip_IdColumn}, false);
			this.relationsip_requiredExtensions.Nested = true;
			this.Relations.Add(this.relationsip_requiredExtensions);
			this.relationsip_messageLimits = new global::System.Data.DataRelation("sip_messageLimits", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tablemessageLimits.sip_IdColumn}, false);
			this.relationsip_messageLimits.Nested = true;
			this.Relations.Add(this.relationsip_messageLimits);
			this.relationsip_transportLayer = new global::System.Data.DataRelation("sip_transportLayer", new global::System.Data.DataColumn[] {
						this.tablesip.sip_IdColumn}, new global::System.Data.DataColumn[] {
						this.tabletransportLayer.sip_IdColumn}, false);
			this.relationsip_transportLayer.Nested = true;
			this.Relations.Add(this.relationsip_transportLayer);
		}
	}
}
