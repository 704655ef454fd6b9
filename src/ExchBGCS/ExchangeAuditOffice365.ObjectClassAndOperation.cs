/*
 * Translates the name of an Exchange PowerShell cmdlet into three display labels: the kind of
 * object the cmdlet acts on, the operation it performs, and a broader area that groups related
 * objects. The whole mapping is one private method built around a string switch. It reads no
 * fields and keeps no state, so it can be called in any order and gives equal output for equal
 * input. A name the table does not list, including null, comes back as three empty strings instead
 * of an exception, so the caller must treat empty labels as "unknown cmdlet".
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Management.Automation;
using System.Security.Cryptography.X509Certificates;

namespace ExchBGCS
{
    public partial class ExchangeAuditOffice365 : IDisposable
    {
        /// <summary>
        /// Returns Item1 = object label, Item2 = operation label, Item3 = area label for the given
        /// cmdlet name. Matching uses the ordinal, case-sensitive string equality of a C# switch on
        /// string, with no trimming. "Set-Mailbox" hits its case, but "set-mailbox" or "Set-Mailbox
        /// " falls through to the empty result, so callers must pass the name exactly as it appears
        /// in the case labels. Worked example: "Add-RoleGroupMember" returns ("Role Group",
        /// "Members added", "Role Based Access Control (RBAC)").
        /// </summary>
        private Tuple<string, string, string> GetObjectClassAndOperationType(string cmdLetName)
        {
            // This object is created on every call, even when a case matches and it is then
            // discarded, and it is the only value the default branch returns. System.Tuple is
            // immutable, so a caller cannot alter the empty labels it receives. Because the items
            // are empty strings rather than null, a caller can store or concatenate them without a
            // null check. To tell an unknown cmdlet from a known one, though, it has to compare
            // the items with the empty string.
            var defTuple = new Tuple<string, string, string>("", "", "");
            // A null cmdLetName does not throw here: a C# switch on a null string matches no case
            // label and goes to default. C# rejects duplicate case labels at compile time, so each
            // cmdlet name can appear only once; to change a mapping, edit the existing case
            // instead of adding another. The order of the cases has no effect on which one
            // matches. They are grouped by the verb before the hyphen so that an existing or
            // missing entry is easy to find.
            switch (cmdLetName)
            {
                // Membership changes get their own operation labels, "Members added" here and
                // "Members Removed" in the Remove-...Member and Remove-UnifiedGroupLinks cases.
                // This keeps them distinguishable in Item2 from ordinary edits such as
                // Set-DistributionGroup, which returns "Properties Modified" for the same object
                // and area.
                case "Add-DistributionGroupMember":
                {
                    return new Tuple<string, string, string>("Distribution Group", "Members added", "Exchange Group");
                }
                // Several cmdlets share one triple. Add-MailboxFolderPermission,
                // Add-MailboxPermission and Add-RecipientPermission, their three Remove- forms and
                // Set-MailboxFolderPermission all return ("Mailbox", "Permissions Modified",
                // "Mailbox"). The result therefore cannot be mapped back to the cmdlet that
                // produced it; keep the cmdlet name next to the triple if it is needed later.
                case "Add-MailboxFolderPermission":
                {
                    return new Tuple<string, string, string>("Mailbox", "Permissions Modified", "Mailbox");
                }
                // Adding a mailbox location is reported as "Properties Modified" rather than as a
                // creation, while Remove-MailboxLocation further down reports "Deleted" for the
                // same object label. The verb alone does not decide the operation label; every
                // case spells out its own.
                case "Add-MailboxLocation":
                {
                    return new Tuple<string, string, string>("Mailbox Location", "Properties Modified", "Mailbox");
                }
                case "Add-MailboxPermission":
                {
                    return new Tuple<string, string, string>("Mailbox", "Permissions Modified", "Mailbox");
                }
                // Public folder permission changes use the area "Public Folder" instead of
                // "Mailbox", which is what separates them from the mailbox permission cases above.
                // Remove-PublicFolderClientPermission returns exactly this triple, so only the
                // cmdlet name shows whether a permission was granted or taken away.
                case "Add-PublicFolderClientPermission":
                {
                    return new Tuple<string, string, string>("Public Folder", "Permissions Modified", "Public Folder");
                }
                case "Add-RecipientPermission":
                {
                    return new Tuple<string, string, string>("Mailbox", "Permissions Modified", "Mailbox");
                }
                case "Add-RoleGroupMember":
                {
                    return new Tuple<string, string, string>("Role Group", "Members added", "Role Based Access Control (RBAC)");
                }
                case "Add-UnifiedGroupLinks":
                {
                    return new Tuple<string, string, string>("Unified Group Links", "Members added", "Exchange Group");
                }
                // The Clear- verb maps to "Cleared", and all three Clear- cases land in area
                // "Client Access". The device cases take their object label from the cmdlet noun,
                // but the text messaging case uses "Mailbox". Object labels are written out per
                // case, not parsed from the name.
                case "Clear-ActiveSyncDevice":
                {
                    return new Tuple<string, string, string>("Active Sync Device", "Cleared", "Client Access");
                }
                case "Clear-MobileDevice":
                {
                    return new Tuple<string, string, string>("Mobile Device", "Cleared", "Client Access");
                }
                case "Clear-TextMessagingAccount":
                {
                    return new Tuple<string, string, string>("Mailbox", "Cleared", "Client Access");
                }
                // Compare- and Complete- each occur once in the table. "Compared" and "Completed"
                // are returned by no other case, so a consumer that counts operations will see at
                // most one source for each.
                case "Compare-TextMessagingVerificationCode":
                {
                    return new Tuple<string, string, string>("Mailbox", "Compared", "Client Access");
                }
                case "Complete-MigrationBatch":
                {
                    return new Tuple<string, string, string>("Migration Batch", "Completed", "Mailbox");
                }
                // Disable- cases mostly report "Disabled", with an object label that restates the
                // cmdlet noun. For example, Disable-JournalRule gives ("Journal Rule", "Disabled",
                // "Journaling"). Disable-InboxRule and Disable-JournalArchiving below report a
                // property change instead, so "Disabled" does not cover every Disable- cmdlet.
                case "Disable-App":
                {
                    return new Tuple<string, string, string>("Add-in", "Disabled", "Add-in");
                }
                case "Disable-AddressListPaging":
                {
                    return new Tuple<string, string, string>("Address List Paging", "Disabled", "Address Book");
                }
                case "Disable-HostedContentFilterRule":
                {
                    return new Tuple<string, string, string>("Hosted Content Filter Rule", "Disabled", "Protection");
                }
                // Turning an inbox rule off is reported as a property change of the rule in area
                // "Mailbox", not as "Disabled". Enable-InboxRule further down returns the same
                // triple, so the output alone does not show which way the rule was switched.
                case "Disable-InboxRule":
                {
                    return new Tuple<string, string, string>("Inbox Rule", "Properties modified", "Mailbox");
                }
                // Journal archiving has no Enable- entry in this table, so Enable-JournalArchiving
                // resolves to the empty triple. Its area is "Messaging Records Management", the
                // area also used by the retention policy cases, whereas the Journal Rule cases use
                // "Journaling".
                case "Disable-JournalArchiving":
                {
                    return new Tuple<string, string, string>("Journal Archiving", "Properties modified", "Messaging Records Management");
                }
                case "Disable-JournalRule":
                {
                    return new Tuple<string, string, string>("Journal Rule", "Disabled", "Journaling");
                }
                case "Disable-Mailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Disabled", "Mailbox");
                }
                case "Disable-MailPublicFolder":
                {
                    return new Tuple<string, string, string>("Public Folder", "Disabled", "Public Folder");
                }
                case "Disable-MalwareFilterRule":
                {
                    return new Tuple<string, string, string>("Malware Filter Rule", "Disabled", "Protection");
                }
                case "Disable-TransportRule":
                {
                    return new Tuple<string, string, string>("Transport Rule", "Disabled", "Rule");
                }
                case "Disable-UMAutoAttendant":
                {
                    return new Tuple<string, string, string>("UM Auto Attendant", "Disabled", "Unified Messaging (UM)");
                }
                // For call answering rules the object label is "Mailbox" while the area stays
                // "Unified Messaging (UM)". The Enable-, New-, Remove- and Set- forms of this
                // cmdlet use the same pairing, so filtering on Item1 "Mailbox" also returns these
                // rule events unless Item3 is checked too.
                case "Disable-UMCallAnsweringRule":
                {
                    return new Tuple<string, string, string>("Mailbox", "Disabled", "Unified Messaging (UM)");
                }
                case "Disable-UMIPGateway":
                {
                    return new Tuple<string, string, string>("UM IP Gateway", "Disabled", "Unified Messaging (UM)");
                }
                case "Disable-UMMailbox":
                {
                    return new Tuple<string, string, string>("UM Mailbox", "Disabled", "Unified Messaging (UM)");
                }
                // The Enable- block matches the Disable- block case for case, with two exceptions:
                // Enable-OrganizationCustomization has no Disable- form here, and
                // Disable-JournalArchiving has no Enable- form. In a pair such as Enable-Mailbox
                // and Disable-Mailbox the two triples differ only in Item2.
                case "Enable-App":
                {
                    return new Tuple<string, string, string>("Add-in", "Enabled", "Add-in");
                }
                case "Enable-AddressListPaging":
                {
                    return new Tuple<string, string, string>("Address List Paging", "Enabled", "Address Book");
                }
                case "Enable-HostedContentFilterRule":
                {
                    return new Tuple<string, string, string>("Hosted Content Filter Rule", "Enabled", "Protection");
                }
                case "Enable-InboxRule":
                {
                    return new Tuple<string, string, string>("Inbox Rule", "Properties modified", "Mailbox");
                }
                case "Enable-JournalRule":
                {
                    return new Tuple<string, string, string>("Journal Rule", "Enabled", "Journaling");
                }
                case "Enable-Mailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Enabled", "Mailbox");
                }
                case "Enable-MailPublicFolder":
                {
                    return new Tuple<string, string, string>("Public Folder", "Enabled", "Public Folder");
                }
                case "Enable-MalwareFilterRule":
                {
                    return new Tuple<string, string, string>("Malware Filter Rule", "Enabled", "Protection");
                }
                // "Organization" as an area appears only here and in Set-OrganizationConfig. Those
                // are the two cases to review if tenant-wide settings need a different grouping.
                case "Enable-OrganizationCustomization":
                {
                    return new Tuple<string, string, string>("Organization Customization", "Enabled", "Organization");
                }
                case "Enable-TransportRule":
                {
                    return new Tuple<string, string, string>("Transport Rule", "Enabled", "Rule");
                }
                case "Enable-UMAutoAttendant":
                {
                    return new Tuple<string, string, string>("UM Auto Attendant", "Enabled", "Unified Messaging (UM)");
                }
                case "Enable-UMCallAnsweringRule":
                {
                    return new Tuple<string, string, string>("Mailbox", "Enabled", "Unified Messaging (UM)");
                }
                case "Enable-UMIPGateway":
                {
                    return new Tuple<string, string, string>("UM IP Gateway", "Enabled", "Unified Messaging (UM)");
                }
                case "Enable-UMMailbox":
                {
                    return new Tuple<string, string, string>("UM Mailbox", "Enabled", "Unified Messaging (UM)");
                }
                // Export- and Import- cases use the bare verbs "Export" and "Import" as operation
                // labels, rather than past-tense words like "Created" or "Deleted". Code that
                // matches on Item2 must use these exact strings. Example:
                // Export-TransportRuleCollection gives ("Transport Rule", "Export", "Rule").
                case "Export-DlpPolicyCollection":
                {
                    return new Tuple<string, string, string>("DLP Policy", "Export", "Data Loss Prevention");
                }
                // The area "Reporting" is returned by this case and by no other, so it forms a
                // group of one when results are grouped on Item3.
                case "Export-MailboxDiagnosticLogs":
                {
                    return new Tuple<string, string, string>("mailbox", "Export", "Reporting");
                }
                case "Export-MigrationReport":
                {
                    return new Tuple<string, string, string>("Migration Report", "Export", "Mailbox");
                }
                case "Export-TransportRuleCollection":
                {
                    return new Tuple<string, string, string>("Transport Rule", "Export", "Rule");
                }
                case "Export-UMCallDataRecord":
                {
                    return new Tuple<string, string, string>("UM Call Data Record", "Export", "Unified Messaging (UM)");
                }
                case "Export-UMPrompt":
                {
                    return new Tuple<string, string, string>("UM Prompt", "Export", "Unified Messaging (UM)");
                }
                // Import-RecipientDataProperty is reported against "Mailbox" in area "Mailbox".
                // The RMS trusted publishing domain has Import-, Remove- and Set- entries, all
                // with the same object label and area, which differ only in Item2.
                case "Import-DlpPolicyCollection":
                {
                    return new Tuple<string, string, string>("DLP Policy", "Import", "Data Loss Prevention");
                }
                case "Import-RecipientDataProperty":
                {
                    return new Tuple<string, string, string>("Mailbox", "Import", "Mailbox");
                }
                case "Import-RMSTrustedPublishingDomain":
                {
                    return new Tuple<string, string, string>("RMS Trusted Publishing Domain", "Import", "Information Right Management (IRM)");
                }
                case "Import-TransportRuleCollection":
                {
                    return new Tuple<string, string, string>("Transport Rule", "Import", "Rule");
                }
                case "Import-UMPrompt":
                {
                    return new Tuple<string, string, string>("UM Prompt", "Import", "Unified Messaging (UM)");
                }
                // New- cases report "Created". The object label usually restates the cmdlet noun
                // with spaces, for example New-ActiveSyncDeviceAccessRule gives "Active Sync
                // Device Access Rule". Because the label is typed out rather than computed, a
                // newly supported cmdlet needs its own case and strings here.
                case "New-ActiveSyncDeviceAccessRule":
                {
                    return new Tuple<string, string, string>("Active Sync Device Access Rule", "Created", "Client Access");
                }
                case "New-ActiveSyncMailboxPolicy":
                {
                    return new Tuple<string, string, string>("Active Sync Mailbox Policy", "Created", "Client Access");
                }
                case "New-AddressBookPolicy":
                {
                    return new Tuple<string, string, string>("Address Book Policy", "Created", "Address Book");
                }
                case "New-AddressList":
                {
                    return new Tuple<string, string, string>("Address List", "Created", "Address Book");
                }
                // New-AdminAuditLogSearch and New-MailboxAuditLogSearch are the New- cases in area
                // "Auditing". The only other "Auditing" entries are Set-AdminAuditLogConfig and
                // Set-MailboxAuditBypassAssociation.
                case "New-AdminAuditLogSearch":
                {
                    return new Tuple<string, string, string>("Admin Audit Log Search", "Created", "Auditing");
                }
                case "New-App":
                {
                    return new Tuple<string, string, string>("Add-in", "Created", "Add-in");
                }
                case "New-AvailabilityConfig":
                {
                    return new Tuple<string, string, string>("Availability Config", "Created", "Sharing");
                }
                case "New-ConnectSubscription":
                {
                    return new Tuple<string, string, string>("RMS Template", "Created", "Mailbox");
                }
                case "New-DataClassification":
                {
                    return new Tuple<string, string, string>("Data Classification", "Created", "Data Loss Prevention");
                }
                // Distribution groups, dynamic distribution groups, unified groups, unified group
                // links and Set-Group all share area "Exchange Group". Item3 gathers them
                // together, while Item1 still tells "Distribution Group", "Dynamic Distribution
                // Group", "Unified Group" and "Group" apart.
                case "New-DistributionGroup":
                {
                    return new Tuple<string, string, string>("Distribution Group", "Created", "Exchange Group");
                }
                case "New-DkimSigningConfig":
                {
                    return new Tuple<string, string, string>("DKIM", "Created", "Protection");
                }
                case "New-DlpPolicy":
                {
                    return new Tuple<string, string, string>("DLP Policy", "Created", "Data Loss Prevention");
                }
                case "New-DynamicDistributionGroup":
                {
                    return new Tuple<string, string, string>("Dynamic Distribution Group", "Created", "Exchange Group");
                }
                // Email address policies use the same string for object and area. The Add-in, Mail
                // Contact, Mail User and Public Folder entries, and the main mailbox cases, follow
                // the same pattern, so for these Item1 and Item3 carry the same text.
                case "New-EmailAddressPolicy":
                {
                    return new Tuple<string, string, string>("Email Address Policy", "Created", "Email Address Policy");
                }
                case "New-Fingerprint":
                {
                    return new Tuple<string, string, string>("Fingerprint", "Created", "Data Loss Prevention");
                }
                case "New-GlobalAddressList":
                {
                    return new Tuple<string, string, string>("Global Address List", "Created", "Address Book");
                }
                case "New-HostedConnectionFilterPolicy":
                {
                    return new Tuple<string, string, string>("Hosted Connection Filter Policy", "Created", "Protection");
                }
                case "New-HostedContentFilterPolicy":
                {
                    return new Tuple<string, string, string>("Hosted Content Filter Policy", "Created", "Protection");
                }
                case "New-HostedContentFilterRule":
                {
                    return new Tuple<string, string, string>("Hosted Content Filter Rule", "Created", "Protection");
                }
                // Hotmail, IMAP and POP subscriptions each get their own object label under area
                // "Mailbox". They have New- and Set- entries but no Remove- entries, so removing
                // one of them resolves to the empty triple.
                case "New-HotmailSubscription":
                {
                    return new Tuple<string, string, string>("Hotmail Subscription", "Created", "Mailbox");
                }
                case "New-ImapSubscription":
                {
                    return new Tuple<string, string, string>("IMAP Subscription", "Created", "Mailbox");
                }
                case "New-InboundConnector":
                {
                    return new Tuple<string, string, string>("Inbound Connector", "Created", "Mail Flow");
                }
                case "New-InboxRule":
                {
                    return new Tuple<string, string, string>("Inbox Rule", "Created", "Mail Flow");
                }
                case "New-IntraOrganizationConnector":
                {
                    return new Tuple<string, string, string>("Intra Organization Connector", "Created", "Federation And Hybrid");
                }
                case "New-JournalRule":
                {
                    return new Tuple<string, string, string>("Journal Rule", "Created", "Journaling");
                }
                // Example: New-Mailbox returns ("Mailbox", "Created", "Mailbox"), and
                // Remove-Mailbox differs only in Item2, "Deleted". New-MailboxRestoreRequest,
                // New-MoveRequest, New-SiteMailbox and New-SiteMailboxProvisioningPolicy also
                // return exactly this triple. A creation of object "Mailbox" can therefore come
                // from any of these cmdlets.
                case "New-Mailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Created", "Mailbox");
                }
                case "New-MailboxAuditLogSearch":
                {
                    return new Tuple<string, string, string>("Mailbox Audit Log Search", "Created", "Auditing");
                }
                case "New-MailboxFolder":
                {
                    return new Tuple<string, string, string>("Mailbox Folder", "Created", "Mailbox");
                }
                case "New-MailboxImportRequest":
                {
                    return new Tuple<string, string, string>("Mailbox Import Request", "Created", "Mailbox");
                }
                case "New-MailboxRelocationRequest":
                {
                    return new Tuple<string, string, string>("Mailbox Relocation Request", "Created", "Mailbox");
                }
                case "New-MailboxRestoreRequest":
                {
                    return new Tuple<string, string, string>("Mailbox", "Created", "Mailbox");
                }
                // Mailbox searches cover the New-, Remove-, Set-, Start- and Stop- verbs. All of
                // them use object "Mailbox Search" and area "In-place eDiscovery & hold", so
                // together they form a complete lifecycle in one area.
                case "New-MailboxSearch":
                {
                    return new Tuple<string, string, string>("Mailbox Search", "Created", "In-place eDiscovery & hold");
                }
                case "New-MailContact":
                {
                    return new Tuple<string, string, string>("Mail Contact", "Created", "Mail Contact");
                }
                case "New-MailMessage":
                {
                    return new Tuple<string, string, string>("Mail Message", "Created", "Mailbox");
                }
                case "New-MailUser":
                {
                    return new Tuple<string, string, string>("Mail User", "Created", "Mail User");
                }
                case "New-MalwareFilterPolicy":
                {
                    return new Tuple<string, string, string>("Malware Filter Policy", "Created", "Protection");
                }
                case "New-MalwareFilterRule":
                {
                    return new Tuple<string, string, string>("Malware Filter Rule", "Created", "Protection");
                }
                // Management roles, role assignments, scopes, role assignment policies and role
                // groups all fall in area "Role Based Access Control (RBAC)". Management roles
                // have New- and Remove- entries but no Set- entry here, while role assignments and
                // scopes have all three.
                case "New-ManagementRole":
                {
                    return new Tuple<string, string, string>("Management Role", "Created", "Role Based Access Control (RBAC)");
                }
                case "New-ManagementRoleAssignment":
                {
                    return new Tuple<string, string, string>("Management Role Assignment", "Created", "Role Based Access Control (RBAC)");
                }
                case "New-ManagementScope":
                {
                    return new Tuple<string, string, string>("Management Scope", "Created", "Role Based Access Control (RBAC)");
                }
                // Migration batches run through New-, Start-, Stop-, Complete-, Set- and Remove-
                // cases. All six use object "Migration Batch" in area "Mailbox", so the batch's
                // history can be read from Item2 alone.
                case "New-MigrationBatch":
                {
                    return new Tuple<string, string, string>("Migration Batch", "Created", "Mailbox");
                }
                case "New-MigrationEndpoint":
                {
                    return new Tuple<string, string, string>("Mailbox Endpoint", "Created", "Mailbox");
                }
                case "New-MobileDeviceMailboxPolicy":
                {
                    return new Tuple<string, string, string>("Mobile Device Mailbox Policy", "Created", "Client Access");
                }
                case "New-MoveRequest":
                {
                    return new Tuple<string, string, string>("Mailbox", "Created", "Mailbox");
                }
                case "New-OfflineAddressBook":
                {
                    return new Tuple<string, string, string>("Offline Address Book", "Created", "Address Book");
                }
                case "New-OnPremisesOrganization":
                {
                    return new Tuple<string, string, string>("On-Premises Organization", "Created", "Federation And Hybrid");
                }
                case "New-OrganizationRelationship":
                {
                    return new Tuple<string, string, string>("Organization Relationship", "Created", "Sharing");
                }
                case "New-OutboundConnector":
                {
                    return new Tuple<string, string, string>("Outbound Connector", "Created", "Mail Flow");
                }
                case "New-OwaMailboxPolicy":
                {
                    return new Tuple<string, string, string>("Owa Mailbox Policy", "Created", "Client Access");
                }
                case "New-PolicyTipConfig":
                {
                    return new Tuple<string, string, string>("Policy Tip Config", "Created", "Data Loss Prevention");
                }
                case "New-PopSubscription":
                {
                    return new Tuple<string, string, string>("POP Subscription", "Created", "Mailbox");
                }
                case "New-PublicFolder":
                {
                    return new Tuple<string, string, string>("Public Folder", "Created", "Public Folder");
                }
                // Public folder migration requests use object "Migration Request" in area "Public
                // Folder". The PublicFolderMailboxMigrationRequest cases use the same object label
                // with area "Mailbox", so only Item3 tells the two kinds of request apart.
                case "New-PublicFolderMigrationRequest":
                {
                    return new Tuple<string, string, string>("Migration Request", "Created", "Public Folder");
                }
                case "New-RemoteDomain":
                {
                    return new Tuple<string, string, string>("Remote Domain", "Created", "Mail Flow");
                }
                case "New-RetentionPolicy":
                {
                    return new Tuple<string, string, string>("Retention Policy", "Created", "Messaging Records Management");
                }
                case "New-RetentionPolicyTag":
                {
                    return new Tuple<string, string, string>("Retention Policy Tag", "Created", "Messaging Records Management");
                }
                case "New-RoleAssignmentPolicy":
                {
                    return new Tuple<string, string, string>("Role Assignment Policy", "Created", "Role Based Access Control (RBAC)");
                }
                case "New-RoleGroup":
                {
                    return new Tuple<string, string, string>("Role Group", "Created", "Role Based Access Control (RBAC)");
                }
                case "New-SchedulingMailbox":
                {
                    return new Tuple<string, string, string>("Scheduling Mailbox", "Created", "Mailbox");
                }
                case "New-SharingPolicy":
                {
                    return new Tuple<string, string, string>("Sharing Policy", "Created", "Sharing");
                }
                // A site mailbox and a site mailbox provisioning policy both come back as
                // ("Mailbox", "Created", "Mailbox"), and their Set- forms both return "Properties
                // Modified" on the same object. A consumer therefore cannot separate policy
                // changes from mailbox changes by the triple alone.
                case "New-SiteMailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Created", "Mailbox");
                }
                case "New-SiteMailboxProvisioningPolicy":
                {
                    return new Tuple<string, string, string>("Mailbox", "Created", "Mailbox");
                }
                case "New-SyncMailPublicFolder":
                {
                    return new Tuple<string, string, string>("Public Folder", "Created", "Public Folder");
                }
                case "New-TransportRule":
                {
                    return new Tuple<string, string, string>("Transport Rule", "Created", "Rule");
                }
                case "New-UMAutoAttendant":
                {
                    return new Tuple<string, string, string>("UM Auto Attendant", "Created", "Unified Messaging (UM)");
                }
                // The New- UM cases each name their own UM object, except call answering rules.
                // Those report "Mailbox" so that they match the Enable-, Disable-, Remove- and
                // Set- forms of the same cmdlet.
                case "New-UMCallAnsweringRule":
                {
                    return new Tuple<string, string, string>("Mailbox", "Created", "Unified Messaging (UM)");
                }
                case "New-UMDialPlan":
                {
                    return new Tuple<string, string, string>("UM Dial Plan", "Created", "Unified Messaging (UM)");
                }
                case "New-UMHuntGroup":
                {
                    return new Tuple<string, string, string>("UM Hunt Group", "Created", "Unified Messaging (UM)");
                }
                case "New-UMIPGateway":
                {
                    return new Tuple<string, string, string>("UM IP Gateway", "Created", "Unified Messaging (UM)");
                }
                case "New-UMMailboxPolicy":
                {
                    return new Tuple<string, string, string>("UM Mailbox Policy", "Created", "Unified Messaging (UM)");
                }
                case "New-UnifiedGroup":
                {
                    return new Tuple<string, string, string>("Unified Group", "Created", "Exchange Group");
                }
                // Remove- cases usually report "Deleted". The exceptions keep a more specific
                // operation: the permission cmdlets report "Permissions Modified", and the
                // ...Member and UnifiedGroupLinks cmdlets report "Members Removed". Example:
                // Remove-TransportRule gives ("Transport Rule", "Deleted", "Rule").
                case "Remove-ActiveSyncDevice":
                {
                    return new Tuple<string, string, string>("Active Sync Device", "Deleted", "Client Access");
                }
                case "Remove-ActiveSyncDeviceAccessRule":
                {
                    return new Tuple<string, string, string>("Active Sync Device Access Rule", "Deleted", "Client Access");
                }
                case "Remove-ActiveSyncMailboxPolicy":
                {
                    return new Tuple<string, string, string>("Active Sync Mailbox Policy", "Deleted", "Client Access");
                }
                case "Remove-AddressBookPolicy":
                {
                    return new Tuple<string, string, string>("Address Book Policy", "Deleted", "Address Book");
                }
                case "Remove-AddressList":
                {
                    return new Tuple<string, string, string>("Address List", "Deleted", "Address Book");
                }
                case "Remove-App":
                {
                    return new Tuple<string, string, string>("Add-in", "Deleted", "Add-in");
                }
                case "Remove-AvailabilityAddressSpace":
                {
                    return new Tuple<string, string, string>("Availability Address Space", "Deleted", "Sharing");
                }
                case "Remove-AvailabilityConfig":
                {
                    return new Tuple<string, string, string>("Availability Config", "Deleted", "Sharing");
                }
                // Blocked sender addresses appear only here, with no New- or Set- case. This is
                // therefore the only cmdlet that yields object "Blocked Sender Address".
                case "Remove-BlockedSenderAddress":
                {
                    return new Tuple<string, string, string>("Blocked Sender Address", "Deleted", "Mailbox");
                }
                case "Remove-ConnectSubscription":
                {
                    return new Tuple<string, string, string>("RMS Template", "Deleted", "Mailbox");
                }
                case "Remove-DataClassification":
                {
                    return new Tuple<string, string, string>("Data Classification", "Deleted", "Data Loss Prevention");
                }
                case "Remove-DistributionGroup":
                {
                    return new Tuple<string, string, string>("Distribution Group", "Deleted", "Exchange Group");
                }
                case "Remove-DistributionGroupMember":
                {
                    return new Tuple<string, string, string>("Distribution Group", "Members Removed", "Exchange Group");
                }
                case "Remove-DlpPolicy":
                {
                    return new Tuple<string, string, string>("DLP Policy", "Deleted", "Data Loss Prevention");
                }
                case "Remove-DynamicDistributionGroup":
                {
                    return new Tuple<string, string, string>("Dynamic Distribution Group", "Deleted", "Exchange Group");
                }
                case "Remove-EmailAddressPolicy":
                {
                    return new Tuple<string, string, string>("Email Address Policy", "Deleted", "Email Address Policy");
                }
                case "Remove-GlobalAddressList":
                {
                    return new Tuple<string, string, string>("Global Address List", "Deleted", "Address Book");
                }
                case "Remove-HostedConnectionFilterPolicy":
                {
                    return new Tuple<string, string, string>("Hosted Connection Filter Policy", "Deleted", "Protection");
                }
                case "Remove-HostedContentFilterPolicy":
                {
                    return new Tuple<string, string, string>("Hosted Content Filter Policy", "Deleted", "Protection");
                }
                case "Remove-HostedContentFilterRule":
                {
                    return new Tuple<string, string, string>("Hosted Content Filter Rule", "Deleted", "Protection");
                }
                // The hybrid configuration is covered by Remove-HybridConfiguration,
                // Set-HybridMailflow and Update-HybridConfiguration. All three report object
                // "Hybrid Configuration" in area "Federation And Hybrid", even though one of them
                // names mail flow in its cmdlet noun.
                case "Remove-HybridConfiguration":
                {
                    return new Tuple<string, string, string>("Hybrid Configuration", "Deleted", "Federation And Hybrid");
                }
                case "Remove-InboundConnector":
                {
                    return new Tuple<string, string, string>("Inbound Connector", "Deleted", "Mail Flow");
                }
                case "Remove-InboxRule":
                {
                    return new Tuple<string, string, string>("Inbox Rule", "Deleted", "Mailbox");
                }
                case "Remove-IntraOrganizationConnector":
                {
                    return new Tuple<string, string, string>("Intra Organization Connector", "Deleted", "Federation And Hybrid");
                }
                case "Remove-JournalRule":
                {
                    return new Tuple<string, string, string>("Journal Rule", "Deleted", "Journaling");
                }
                case "Remove-Mailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Deleted", "Mailbox");
                }
                case "Remove-MailboxFolderPermission":
                {
                    return new Tuple<string, string, string>("Mailbox", "Permissions Modified", "Mailbox");
                }
                case "Remove-MailboxImportRequest":
                {
                    return new Tuple<string, string, string>("Mailbox Import Request", "Deleted", "Mailbox");
                }
                case "Remove-MailboxLocation":
                {
                    return new Tuple<string, string, string>("Mailbox Location", "Deleted", "Mailbox");
                }
                case "Remove-MailboxPermission":
                {
                    return new Tuple<string, string, string>("Mailbox", "Permissions Modified", "Mailbox");
                }
                case "Remove-MailboxRestoreRequest":
                {
                    return new Tuple<string, string, string>("Mailbox", "Deleted", "Mailbox");
                }
                case "Remove-MailboxSearch":
                {
                    return new Tuple<string, string, string>("Mailbox Search", "Deleted", "In-place eDiscovery & hold");
                }
                case "Remove-MailContact":
                {
                    return new Tuple<string, string, string>("Mail Contact", "Deleted", "Mail Contact");
                }
                case "Remove-MailUser":
                {
                    return new Tuple<string, string, string>("Mail User", "Deleted", "Mail User");
                }
                case "Remove-MalwareFilterPolicy":
                {
                    return new Tuple<string, string, string>("Malware Filter Policy", "Deleted", "Protection");
                }
                case "Remove-MalwareFilterRule":
                {
                    return new Tuple<string, string, string>("Malware Filter Rule", "Deleted", "Protection");
                }
                case "Remove-ManagementRole":
                {
                    return new Tuple<string, string, string>("Management Role", "Deleted", "Role Based Access Control (RBAC)");
                }
                case "Remove-ManagementRoleAssignment":
                {
                    return new Tuple<string, string, string>("Management Role Assignment", "Deleted", "Role Based Access Control (RBAC)");
                }
                case "Remove-ManagementScope":
                {
                    return new Tuple<string, string, string>("Management Scope", "Deleted", "Role Based Access Control (RBAC)");
                }
                case "Remove-MigrationBatch":
                {
                    return new Tuple<string, string, string>("Migration Batch", "Deleted", "Mailbox");
                }
                case "Remove-MigrationEndpoint":
                {
                    return new Tuple<string, string, string>("Mailbox Endpoint", "Deleted", "Mailbox");
                }
                case "Remove-MigrationUser":
                {
                    return new Tuple<string, string, string>("Migration User", "Deleted", "Mailbox");
                }
                case "Remove-MobileDevice":
                {
                    return new Tuple<string, string, string>("Mobile Device", "Deleted", "Client Access");
                }
                case "Remove-MobileDeviceMailboxPolicy":
                {
                    return new Tuple<string, string, string>("Mobile Device Mailbox Policy", "Deleted", "Client Access");
                }
                case "Remove-MoveRequest":
                {
                    return new Tuple<string, string, string>("Mailbox", "Deleted", "Mailbox");
                }
                // MRS requests have Remove-, Resume- and Suspend- entries but no New- or Set-
                // entry. Creating or editing one resolves to the empty triple.
                case "Remove-MRSRequest":
                {
                    return new Tuple<string, string, string>("MRS Request", "Deleted", "Federation And Hybrid");
                }
                case "Remove-OfflineAddressBook":
                {
                    return new Tuple<string, string, string>("Offline Address Book", "Deleted", "Address Book");
                }
                case "Remove-OnPremisesOrganization":
                {
                    return new Tuple<string, string, string>("On-Premises Organization", "Deleted", "Federation And Hybrid");
                }
                case "Remove-OrganizationRelationship":
                {
                    return new Tuple<string, string, string>("Organization Relationship", "Deleted", "Sharing");
                }
                case "Remove-OutboundConnector":
                {
                    return new Tuple<string, string, string>("Outbound Connector", "Deleted", "Mail Flow");
                }
                case "Remove-OwaMailboxPolicy":
                {
                    return new Tuple<string, string, string>("Owa Mailbox Policy", "Deleted", "Client Access");
                }
                case "Remove-PolicyTipConfig":
                {
                    return new Tuple<string, string, string>("Policy Tip Config", "Deleted", "Data Loss Prevention");
                }
                case "Remove-PublicFolder":
                {
                    return new Tuple<string, string, string>("Public Folder", "Deleted", "Public Folder");
                }
                case "Remove-PublicFolderClientPermission":
                {
                    return new Tuple<string, string, string>("Public Folder", "Permissions Modified", "Public Folder");
                }
                case "Remove-PublicFolderMigrationRequest":
                {
                    return new Tuple<string, string, string>("Migration Request", "Deleted", "Public Folder");
                }
                case "Remove-RecipientPermission":
                {
                    return new Tuple<string, string, string>("Mailbox", "Permissions Modified", "Mailbox");
                }
                case "Remove-RemoteDomain":
                {
                    return new Tuple<string, string, string>("Remote Domain", "Deleted", "Mail Flow");
                }
                case "Remove-RetentionPolicy":
                {
                    return new Tuple<string, string, string>("Retention Policy", "Deleted", "Messaging Records Management");
                }
                case "Remove-RetentionPolicyTag":
                {
                    return new Tuple<string, string, string>("Retention Policy Tag", "Deleted", "Messaging Records Management");
                }
                case "Remove-RMSTrustedPublishingDomain":
                {
                    return new Tuple<string, string, string>("RMS Trusted Publishing Domain", "Deleted", "Information Right Management (IRM)");
                }
                case "Remove-RoleAssignmentPolicy":
                {
                    return new Tuple<string, string, string>("Role Assignment Policy", "Deleted", "Role Based Access Control (RBAC)");
                }
                case "Remove-RoleGroup":
                {
                    return new Tuple<string, string, string>("Role Group", "Deleted", "Role Based Access Control (RBAC)");
                }
                case "Remove-RoleGroupMember":
                {
                    return new Tuple<string, string, string>("Role Group", "Members Removed", "Role Based Access Control (RBAC)");
                }
                case "Remove-SharingPolicy":
                {
                    return new Tuple<string, string, string>("Sharing Policy", "Deleted", "Sharing");
                }
                case "Remove-SyncMailPublicFolder":
                {
                    return new Tuple<string, string, string>("Public Folder", "Deleted", "Public Folder");
                }
                case "Remove-TransportRule":
                {
                    return new Tuple<string, string, string>("Transport Rule", "Deleted", "Rule");
                }
                case "Remove-UMAutoAttendant":
                {
                    return new Tuple<string, string, string>("UM Auto Attendant", "Deleted", "Unified Messaging (UM)");
                }
                case "Remove-UMCallAnsweringRule":
                {
                    return new Tuple<string, string, string>("Mailbox", "Deleted", "Unified Messaging (UM)");
                }
                case "Remove-UMDialPlan":
                {
                    return new Tuple<string, string, string>("UM Dial Plan", "Deleted", "Unified Messaging (UM)");
                }
                case "Remove-UMHuntGroup":
                {
                    return new Tuple<string, string, string>("UM Hunt Group", "Deleted", "Unified Messaging (UM)");
                }
                case "Remove-UMIPGateway":
                {
                    return new Tuple<string, string, string>("UM IP Gateway", "Deleted", "Unified Messaging (UM)");
                }
                case "Remove-UMMailboxPolicy":
                {
                    return new Tuple<string, string, string>("UM Mailbox Policy", "Deleted", "Unified Messaging (UM)");
                }
                case "Remove-UnifiedGroup":
                {
                    return new Tuple<string, string, string>("Unified Group", "Deleted", "Exchange Group");
                }
                case "Remove-UnifiedGroupLinks":
                {
                    return new Tuple<string, string, string>("Unified Group Links", "Members Removed", "Exchange Group");
                }
                // Removing a user photo is reported as deleting a "Mailbox" object. Set-UserPhoto
                // further down returns the same object and area with "Properties Modified", so
                // Item2 is the only difference.
                case "Remove-UserPhoto":
                {
                    return new Tuple<string, string, string>("Mailbox", "Deleted", "Mailbox");
                }
                // Resume- cases report "Resume". Every Suspend- case further down has a Resume-
                // case here with the same Item1 and Item3, so only Item2 tells a pause from a
                // restart. Resume-PublicFolderMailboxMigrationRequest has no Suspend- partner in
                // the table.
                case "Resume-MailboxImportRequest":
                {
                    return new Tuple<string, string, string>("Mailbox Import Request", "Resume", "Mailbox");
                }
                case "Resume-MailboxRestoreRequest":
                {
                    return new Tuple<string, string, string>("Mailbox", "Resume", "Mailbox");
                }
                case "Resume-MoveRequest":
                {
                    return new Tuple<string, string, string>("Mailbox", "Resume", "Mailbox");
                }
                case "Resume-MRSRequest":
                {
                    return new Tuple<string, string, string>("MRS Request", "Resume", "Federation and Hybrid");
                }
                case "Resume-PublicFolderMailboxMigrationRequest":
                {
                    return new Tuple<string, string, string>("Migration Request", "Resume", "Mailbox");
                }
                case "Resume-PublicFolderMigrationRequest":
                {
                    return new Tuple<string, string, string>("Migration Request", "Resume", "Public Folder");
                }
                // Key rotation is reported like an edit. It returns the same triple as
                // Set-DkimSigningConfig, ("DKIM", "Properties Modified", "Protection"), and no
                // operation label is reserved for rotation.
                case "Rotate-DkimSigningConfig":
                {
                    return new Tuple<string, string, string>("DKIM", "Properties Modified", "Protection");
                }
                // Sending a verification code is reported as a property change on "Mailbox" in
                // area "Client Access". This is the same triple as Set-TextMessagingAccount.
                case "Send-TextMessagingVerificationCode":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Client Access");
                }
                // Set- cases report "Properties Modified", with one exception:
                // Set-MailboxFolderPermission reports "Permissions Modified". Example:
                // Set-AcceptedDomain gives ("Accepted Domain", "Properties Modified", "Mail
                // Flow"). Accepted domains appear only under Set-, so New-AcceptedDomain or
                // Remove-AcceptedDomain resolves to the empty triple.
                case "Set-AcceptedDomain":
                {
                    return new Tuple<string, string, string>("Accepted Domain", "Properties Modified", "Mail Flow");
                }
                case "Set-ActiveSyncDeviceAccessRule":
                {
                    return new Tuple<string, string, string>("Active Sync Device Access Rule", "Properties Modified", "Client Access");
                }
                case "Set-ActiveSyncMailboxPolicy":
                {
                    return new Tuple<string, string, string>("Active Sync Mailbox Policy", "Properties Modified", "Client Access");
                }
                case "Set-ActiveSyncOrganizationSettings":
                {
                    return new Tuple<string, string, string>("Active Sync Organization Settings", "Properties Modified", "Client Access");
                }
                case "Set-AddressBookPolicy":
                {
                    return new Tuple<string, string, string>("Address Book Policy", "Properties Modified", "Address Book");
                }
                case "Set-AddressList":
                {
                    return new Tuple<string, string, string>("Address List", "Properties Modified", "Address Book");
                }
                case "Set-AdminAuditLogConfig":
                {
                    return new Tuple<string, string, string>("Admin Audit Log Config", "Properties Modified", "Auditing");
                }
                case "Set-App":
                {
                    return new Tuple<string, string, string>("Add-in", "Properties Modified", "Add-in");
                }
                case "Set-AvailabilityConfig":
                {
                    return new Tuple<string, string, string>("Availability Config", "Properties Modified", "Sharing");
                }
                // Set-CASMailbox returns the same Item1 and Item2 as Set-Mailbox, but with area
                // "Client Access". The same applies to Set-MailboxRegionalConfiguration and
                // Set-MailboxSpellingConfiguration, so Item3 is what separates client settings
                // from other mailbox edits.
                case "Set-CASMailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Client Access");
                }
                case "Set-ConnectSubscription":
                {
                    return new Tuple<string, string, string>("RMS Template", "Properties Modified", "Mailbox");
                }
                case "Set-Contact":
                {
                    return new Tuple<string, string, string>("Mail Contact", "Properties Modified", "Mail Contact");
                }
                case "Set-DataClassification":
                {
                    return new Tuple<string, string, string>("Data Classification", "Properties Modified", "Data Loss Prevention");
                }
                case "Set-DistributionGroup":
                {
                    return new Tuple<string, string, string>("Distribution Group", "Properties Modified", "Exchange Group");
                }
                case "Set-DkimSigningConfig":
                {
                    return new Tuple<string, string, string>("DKIM", "Properties Modified", "Protection");
                }
                case "Set-DlpPolicy":
                {
                    return new Tuple<string, string, string>("DLP Policy", "Properties Modified", "Data Loss Prevention");
                }
                case "Set-DynamicDistributionGroup":
                {
                    return new Tuple<string, string, string>("Dynamic Distribution Group", "Properties Modified", "Exchange Group");
                }
                case "Set-EmailAddressPolicy":
                {
                    return new Tuple<string, string, string>("Email Address Policy", "Properties Modified", "Email Address Policy");
                }
                case "Set-FederatedOrganizationIdentifier":
                {
                    return new Tuple<string, string, string>("Federation Organization Identifier", "Properties Modified", "Federation And Hybrid");
                }
                case "Set-FocusedInbox":
                {
                    return new Tuple<string, string, string>("Mailbox ", "Properties Modified", "Mailbox");
                }
                case "Set-GlobalAddressList":
                {
                    return new Tuple<string, string, string>("Global Address List", "Properties Modified", "Address Book");
                }
                // "Group" as an object label occurs only here. Its area "Exchange Group" is shared
                // with the distribution and unified group cases.
                case "Set-Group":
                {
                    return new Tuple<string, string, string>("Group", "Properties Modified", "Exchange Group");
                }
                case "Set-GroupMailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Mailbox");
                }
                case "Set-HostedConnectionFilterPolicy":
                {
                    return new Tuple<string, string, string>("Hosted Connection Filter Policy", "Properties Modified", "Protection");
                }
                case "Set-HostedContentFilterPolicy":
                {
                    return new Tuple<string, string, string>("Hosted Content Filter Policy", "Properties Modified", "Protection");
                }
                case "Set-HostedContentFilterRule":
                {
                    return new Tuple<string, string, string>("Hosted Content Filter Rule", "Properties Modified", "Protection");
                }
                case "Set-HostedOutboundSpamFilterPolicy":
                {
                    return new Tuple<string, string, string>("Hosted Outbound Spam Filter Policy", "Properties Modified", "Protection");
                }
                case "Set-HotmailSubscription":
                {
                    return new Tuple<string, string, string>("Hotmail Subscription", "Properties Modified", "Mailbox");
                }
                case "Set-HybridMailflow":
                {
                    return new Tuple<string, string, string>("Hybrid Configuration", "Properties Modified", "Federation And Hybrid");
                }
                case "Set-ImapSubscription":
                {
                    return new Tuple<string, string, string>("IMAP Subscription", "Properties Modified", "Mailbox");
                }
                case "Set-InboundConnector":
                {
                    return new Tuple<string, string, string>("Inbound Connector", "Properties Modified", "Mail Flow");
                }
                case "Set-InboxRule":
                {
                    return new Tuple<string, string, string>("Inbox Rule", "Properties Modified", "Mailbox");
                }
                case "Set-IntraOrganizationConnector":
                {
                    return new Tuple<string, string, string>("Intra Organization Connector", "Properties Modified", "Federation And Hybrid");
                }
                // IRM configuration has Set- and Test- entries only. Both use object "IRM
                // Configuration" in the IRM area and differ in Item2 as "Properties Modified" or
                // "Tested".
                case "Set-IRMConfiguration":
                {
                    return new Tuple<string, string, string>("IRM Configuration", "Properties Modified", "Information Right Management (IRM)");
                }
                case "Set-JournalRule":
                {
                    return new Tuple<string, string, string>("Journal Rule", "Properties Modified", "Journaling");
                }
                case "Set-LinkedUser":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Mailbox");
                }
                case "Set-Mailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Mailbox");
                }
                // The audit bypass setting is reported on object "Mailbox" but in area "Auditing".
                // This is the only "Mailbox" object placed in that area, so grouping on Item3
                // separates it from other mailbox edits.
                case "Set-MailboxAuditBypassAssociation":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Auditing");
                }
                case "Set-MailboxFolderPermission":
                {
                    return new Tuple<string, string, string>("Mailbox", "Permissions Modified", "Mailbox");
                }
                case "Set-MailboxImportRequest":
                {
                    return new Tuple<string, string, string>("Mailbox Import Request", "Properties Modified", "Mailbox");
                }
                case "Set-MailboxLocation":
                {
                    return new Tuple<string, string, string>("Mailbox Location", "Properties Modified", "Mailbox");
                }
                case "Set-MailboxPlan":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Mailbox");
                }
                case "Set-MailboxRegionalConfiguration":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Client Access");
                }
                case "Set-MailboxRelocationRequest":
                {
                    return new Tuple<string, string, string>("Mailbox Relocation Request", "Properties Modified", "Mailbox");
                }
                case "Set-MailboxRestoreRequest":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Mailbox");
                }
                case "Set-MailboxSearch":
                {
                    return new Tuple<string, string, string>("Mailbox Search", "Properties Modified", "In-place eDiscovery & hold");
                }
                case "Set-MailboxSpellingConfiguration":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Client Access");
                }
                case "Set-MailContact":
                {
                    return new Tuple<string, string, string>("Mail Contact", "Properties Modified", "Mail Contact");
                }
                case "Set-MailPublicFolder":
                {
                    return new Tuple<string, string, string>("Public Folder", "Properties Modified", "Public Folder");
                }
                case "Set-MailUser":
                {
                    return new Tuple<string, string, string>("Mail User", "Properties Modified", "Mail User");
                }
                case "Set-MalwareFilterPolicy":
                {
                    return new Tuple<string, string, string>("Malware Filter Policy", "Properties Modified", "Protection");
                }
                case "Set-MalwareFilterRule":
                {
                    return new Tuple<string, string, string>("Malware Filter Rule", "Properties Modified", "Protection");
                }
                case "Set-ManagementRoleAssignment":
                {
                    return new Tuple<string, string, string>("Management Role Assignment", "Properties Modified", "Role Based Access Control (RBAC)");
                }
                case "Set-ManagementScope":
                {
                    return new Tuple<string, string, string>("Management Scope", "Properties Modified", "Role Based Access Control (RBAC)");
                }
                case "Set-MigrationBatch":
                {
                    return new Tuple<string, string, string>("Migration Batch", "Properties Modified", "Mailbox");
                }
                case "Set-MigrationEndpoint":
                {
                    return new Tuple<string, string, string>("Mailbox Endpoint", "Properties Modified", "Mailbox");
                }
                case "Set-MobileDeviceMailboxPolicy":
                {
                    return new Tuple<string, string, string>("Mobile Device Mailbox Policy", "Properties Modified", "Client Access");
                }
                case "Set-MoveRequest":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Mailbox");
                }
                case "Set-OfflineAddressBook":
                {
                    return new Tuple<string, string, string>("Offline Address Book", "Properties Modified", "Address Book");
                }
                // The OME configuration is the only entry with area "Office 365 Messaging
                // Encryption (OME)", so it forms its own group when results are grouped on Item3.
                case "Set-OMEConfiguration":
                {
                    return new Tuple<string, string, string>("OME Configuration", "Properties Modified", "Office 365 Messaging Encryption (OME)");
                }
                case "Set-OnPremisesOrganization":
                {
                    return new Tuple<string, string, string>("On-Premises Organization", "Properties Modified", "Federation And Hybrid");
                }
                case "Set-OrganizationConfig":
                {
                    return new Tuple<string, string, string>("Organization Config", "Properties Modified", "Organization");
                }
                case "Set-OrganizationRelationship":
                {
                    return new Tuple<string, string, string>("Organization Relationship", "Properties Modified", "Sharing");
                }
                case "Set-OutboundConnector":
                {
                    return new Tuple<string, string, string>("Outbound Connector", "Properties Modified", "Mail Flow");
                }
                case "Set-OwaMailboxPolicy":
                {
                    return new Tuple<string, string, string>("Owa Mailbox Policy", "Properties Modified", "Client Access");
                }
                case "Set-PolicyTipConfig":
                {
                    return new Tuple<string, string, string>("Policy Tip Config", "Properties Modified", "Data Loss Prevention");
                }
                case "Set-PopSubscription":
                {
                    return new Tuple<string, string, string>("POP Subscription", "Properties Modified", "Mailbox");
                }
                case "Set-PublicFolder":
                {
                    return new Tuple<string, string, string>("Public Folder", "Properties Modified", "Public Folder");
                }
                case "Set-PublicFolderMailboxMigrationRequest":
                {
                    return new Tuple<string, string, string>("Migration Request", "Properties Modified", "Mailbox");
                }
                case "Set-PublicFolderMigrationRequest":
                {
                    return new Tuple<string, string, string>("Migration Request", "Properties Modified", "Public Folder");
                }
                case "Set-RemoteDomain":
                {
                    return new Tuple<string, string, string>("Remote Domain", "Properties Modified", "Mail Flow");
                }
                case "Set-ResourceConfig":
                {
                    return new Tuple<string, string, string>("Resource Config", "Properties Modified", "Mailbox");
                }
                case "Set-RetentionPolicy":
                {
                    return new Tuple<string, string, string>("Retention Policy", "Properties Modified", "Messaging Records Management");
                }
                case "Set-RetentionPolicyTag":
                {
                    return new Tuple<string, string, string>("Retention Policy Tag", "Properties Modified", "Messaging Records Management");
                }
                case "Set-RMSTemplate":
                {
                    return new Tuple<string, string, string>("RMS Template", "Properties Modified", "Information Right Management (IRM)");
                }
                case "Set-RMSTrustedPublishingDomain":
                {
                    return new Tuple<string, string, string>("RMS Trusted Publishing Domain", "Properties Modified", "Information Right Management (IRM)");
                }
                case "Set-RoleAssignmentPolicy":
                {
                    return new Tuple<string, string, string>("Role Assignment Policy", "Properties Modified", "Role Based Access Control (RBAC)");
                }
                case "Set-RoleGroup":
                {
                    return new Tuple<string, string, string>("Role Group", "Properties Modified", "Role Based Access Control (RBAC)");
                }
                case "Set-SharingPolicy":
                {
                    return new Tuple<string, string, string>("Sharing Policy", "Properties Modified", "Sharing");
                }
                case "Set-SiteMailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Mailbox");
                }
                case "Set-SiteMailboxProvisioningPolicy":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Mailbox");
                }
                // S/MIME settings appear only as a Set- case, under area "Client Access". Any
                // other verb for this object resolves to the empty triple.
                case "Set-SmimeConfig":
                {
                    return new Tuple<string, string, string>("Smime Config", "Properties Modified", "Client Access");
                }
                case "Set-TextMessagingAccount":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Client Access");
                }
                case "Set-TransportConfig":
                {
                    return new Tuple<string, string, string>("Transport config", "Properties Modified", "Mail Flow");
                }
                case "Set-TransportRule":
                {
                    return new Tuple<string, string, string>("Transport Rule", "Properties Modified", "Rule");
                }
                case "Set-UMAutoAttendant":
                {
                    return new Tuple<string, string, string>("UM Auto Attendant", "Properties Modified", "Unified Messaging (UM)");
                }
                case "Set-UMCallAnsweringRule":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Unified Messaging (UM)");
                }
                case "Set-UMDialPlan":
                {
                    return new Tuple<string, string, string>("UM Dial Plan", "Properties Modified", "Unified Messaging (UM)");
                }
                case "Set-UMIPGateway":
                {
                    return new Tuple<string, string, string>("UM IP Gateway", "Properties Modified", "Unified Messaging (UM)");
                }
                // Set-UMMailbox, Set-UMMailboxConfiguration and Set-UMMailboxPIN return the same
                // triple ("UM Mailbox", "Properties Modified", "Unified Messaging (UM)"). A PIN
                // change is therefore not distinguishable from other UM mailbox edits in the
                // output.
                case "Set-UMMailbox":
                {
                    return new Tuple<string, string, string>("UM Mailbox", "Properties Modified", "Unified Messaging (UM)");
                }
                case "Set-UMMailboxConfiguration":
                {
                    return new Tuple<string, string, string>("UM Mailbox", "Properties Modified", "Unified Messaging (UM)");
                }
                case "Set-UMMailboxPIN":
                {
                    return new Tuple<string, string, string>("UM Mailbox", "Properties Modified", "Unified Messaging (UM)");
                }
                case "Set-UMMailboxPolicy":
                {
                    return new Tuple<string, string, string>("UM Mailbox Policy", "Properties Modified", "Unified Messaging (UM)");
                }
                case "Set-UnifiedGroup":
                {
                    return new Tuple<string, string, string>("Unified Group", "Properties Modified", "Exchange Group");
                }
                // Set-User returns ("Mailbox", "Properties Modified", "Mailbox"). So do
                // Set-Mailbox, Set-LinkedUser, Set-MailboxPlan, Set-GroupMailbox, Set-SiteMailbox,
                // Set-SiteMailboxProvisioningPolicy, Set-MoveRequest, Set-MailboxRestoreRequest
                // and Set-UserPhoto. This is the triple shared by the most cmdlets in the table.
                case "Set-User":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Mailbox");
                }
                case "Set-UserPhoto":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Mailbox");
                }
                // Start- and Stop- cases report "Started" and "Stopped". Mailbox searches,
                // migration batches and UM phone sessions have both verbs, while
                // Start-ManagedFolderAssistant has no Stop- partner and reports against object
                // "Mailbox".
                case "Start-MailboxSearch":
                {
                    return new Tuple<string, string, string>("Mailbox Search", "Started", "In-place eDiscovery & hold");
                }
                case "Start-ManagedFolderAssistant":
                {
                    return new Tuple<string, string, string>("Mailbox", "Started", "Mailbox");
                }
                case "Start-MigrationBatch":
                {
                    return new Tuple<string, string, string>("Migration Batch", "Started", "Mailbox");
                }
                case "Start-UMPhoneSession":
                {
                    return new Tuple<string, string, string>("UM Phone Session", "Started", "Unified Messaging (UM)");
                }
                case "Stop-MailboxSearch":
                {
                    return new Tuple<string, string, string>("Mailbox Search", "Stopped", "In-place eDiscovery & hold");
                }
                case "Stop-MigrationBatch":
                {
                    return new Tuple<string, string, string>("Migration Batch", "Stopped", "Mailbox");
                }
                case "Stop-UMPhoneSession":
                {
                    return new Tuple<string, string, string>("UM Phone Session", "Stopped", "Unified Messaging (UM)");
                }
                case "Suspend-MailboxImportRequest":
                {
                    return new Tuple<string, string, string>("Mailbox Import Request", "Suspended", "Mailbox");
                }
                case "Suspend-MailboxRestoreRequest":
                {
                    return new Tuple<string, string, string>("Mailbox", "Suspended", "Mailbox");
                }
                case "Suspend-MoveRequest":
                {
                    return new Tuple<string, string, string>("Mailbox", "Suspended", "Mailbox");
                }
                case "Suspend-MRSRequest":
                {
                    return new Tuple<string, string, string>("MRS Request", "Suspended", "Federation and Hybrid");
                }
                case "Suspend-PublicFolderMigrationRequest":
                {
                    return new Tuple<string, string, string>("Migration Request", "Suspended", "Public Folder");
                }
                // Test- cases report "Tested" on the object of the related cmdlet family. For
                // example, Test-IRMConfiguration shares Item1 and Item3 with Set-IRMConfiguration,
                // and Test-OrganizationRelationship shares them with Set-OrganizationRelationship.
                case "Test-DataClassification":
                {
                    return new Tuple<string, string, string>("Data Classification", "Tested", "Data Loss Prevention");
                }
                case "Test-IRMConfiguration":
                {
                    return new Tuple<string, string, string>("IRM Configuration", "Tested", "Information Right Management (IRM)");
                }
                case "Test-MigrationServerAvailability":
                {
                    return new Tuple<string, string, string>("Migration Server Availability", "Tested", "Mailbox");
                }
                case "Test-OrganizationRelationship":
                {
                    return new Tuple<string, string, string>("Organization Relationship", "Tested", "Sharing");
                }
                case "Test-SiteMailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Tested", "Mailbox");
                }
                // "Undeleted" is returned only by this case. Restoring a soft-deleted mailbox is
                // therefore the one event in the table with that operation on object "Mailbox".
                case "Undo-SoftDeletedMailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Undeleted", "Mailbox");
                }
                // Update- cases report "Properties Modified". Update-DistributionGroupMember
                // returns the same triple as Set-DistributionGroup and not a member label, and
                // Update-RoleGroupMember likewise matches Set-RoleGroup.
                case "Update-DistributionGroupMember":
                {
                    return new Tuple<string, string, string>("Distribution Group", "Properties Modified", "Exchange Group");
                }
                case "Update-HybridConfiguration":
                {
                    return new Tuple<string, string, string>("Hybrid Configuration", "Properties Modified", "Federation And Hybrid");
                }
                case "Update-PublicFolderMailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Mailbox");
                }
                case "Update-RoleGroupMember":
                {
                    return new Tuple<string, string, string>("Role Group", "Properties Modified", "Role Based Access Control (RBAC)");
                }
                case "Update-SiteMailbox":
                {
                    return new Tuple<string, string, string>("Mailbox", "Properties Modified", "Mailbox");
                }
                // Validate- appears only once, and "Validated" is returned by no other case.
                case "Validate-OutboundConnector":
                {
                    return new Tuple<string, string, string>("Outbound Connector", "Validated", "Mail Flow");
                }
                // This branch is reached for any name not listed above, for null, and for a listed
                // name that differs only in letter case or surrounding whitespace. No Get- cmdlet
                // appears in the table, so every Get- name ends up here. Returning the prepared
                // empty triple instead of throwing leaves it to the caller to skip, log or keep
                // such records.
                default:
                    return defTuple;
            }
        }
    }
}
