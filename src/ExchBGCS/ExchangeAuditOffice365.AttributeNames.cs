/*
 * Turns a raw attribute name and its recorded value into a pair of readable strings: a display
 * label and a display value. It does this by matching the name against a long list of exact,
 * case-sensitive spellings in one switch. Most matches only swap in a friendlier label and hand
 * the value back untouched. A smaller set also rewrites known enumeration values into sentences,
 * and a few reshape the value text by splitting or replacing characters. Names that match nothing
 * fall to SplitCamelCase on the same instance, which supplies the label, and the method itself
 * reads or writes no fields, so its result depends only on its two arguments and that helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace ExchBGCS
{
    public partial class ExchangeAuditOffice365 : IDisposable
    {
        /// <summary>
        /// Returns a new two-element array: index 0 holds the display label and index 1 holds the
        /// display value. The label is always reassigned, either from a fixed string in a case or
        /// by SplitCamelCase for unmatched names. The value keeps the caller's text unless a case
        /// recognises it. For example, ("Scope", "Global") yields ["Scope", "All Messages"], while
        /// ("Scope", "Partial") yields ["Scope", "Partial"], because only the three listed values
        /// are rewritten. Most cases carry a null changeValue through as null. From,
        /// AgeLimitForRetention, PasswordExpiration, AgeLimit, RetainDeletedItemsFor and
        /// BusinessHoursSchedule call string methods on it directly and need a non-null value.
        /// </summary>
        private string[] GetAttributeAndValueType(string changeAttribute, string changeValue)
        {
            // Seeding the array with both inputs is what lets every relabel-only case leave the
            // value untouched. Without it, strs[1] would be null for the many cases that never
            // assign it, and the caller would lose the recorded value.
            string[] strs = new string[] { changeAttribute, changeValue };
            // A string switch compares exactly and case-sensitively, so "imapEnabled" would not
            // hit the "ImapEnabled" case and would reach the default branch instead. A null
            // changeAttribute also lands in default, since no case label matches null.
            switch (changeAttribute)
            {
                // This first block relabels mailbox and contact properties. None of these cases
                // assign strs[1], so values such as names, phone numbers or addresses pass through
                // exactly as received.
                case "User":
                    {
                        strs[0] = "Assign To";
                        break;
                    }
                case "FirstName":
                    {
                        strs[0] = "First Name";
                        break;
                    }
                case "LastName":
                    {
                        strs[0] = "Last Name";
                        break;
                    }
                case "DisplayName":
                    {
                        strs[0] = "Display Name";
                        break;
                    }
                // The label chosen here bears no relation to the spelling of the key. A search
                // from an output heading back to the raw attribute must go through this table;
                // splitting the heading into words will not recover the name.
                case "MicrosoftOnlineServiceID":
                    {
                        strs[0] = "User ID";
                        break;
                    }
                case "MailTip":
                    {
                        strs[0] = "Mail Tip";
                        break;
                    }
                case "StreetAddress":
                    {
                        strs[0] = "Street";
                        break;
                    }
                case "StateorProvince":
                    {
                        strs[0] = "State or Province";
                        break;
                    }
                case "PostalCode":
                    {
                        strs[0] = "Zip or Postal Code";
                        break;
                    }
                case "CountryOrRegion":
                    {
                        strs[0] = "Country or Region";
                        break;
                    }
                // Phone and MobilePhone each have their own case and distinct labels. A related
                // name that is not listed, such as "HomePhone", falls to the default branch and
                // gets whatever label SplitCamelCase produces.
                case "Phone":
                    {
                        strs[0] = "Work Phone";
                        break;
                    }
                case "MobilePhone":
                    {
                        strs[0] = "Mobile Phone";
                        break;
                    }
                case "OWAforDevicesEnabled":
                    {
                        strs[0] = "OWA For Devices";
                        break;
                    }
                // ActiveSyncEnabled shares the label "Exchange Active Sync" with
                // ActiveSyncIntegrationEnabled further down. After translation, the two attributes
                // cannot be told apart by label alone.
                case "ActiveSyncEnabled":
                    {
                        strs[0] = "Exchange Active Sync";
                        break;
                    }
                case "OWAEnabled":
                    {
                        strs[0] = "Outlook on the web";
                        break;
                    }
                // The key is matched with its mixed capitalisation exactly as written here. A name
                // with any other capitalisation of the same letters misses this case and is
                // labelled in the default branch.
                case "UMMAilboxPolicy":
                    {
                        strs[0] = "UM Mailbox Policy";
                        break;
                    }
                case "Extensions":
                    {
                        strs[0] = "Extension Number";
                        break;
                    }
                // Archive and ArchiveName are separate keys with separate labels. Only the exact
                // name decides which label is used, and neither case touches the value.
                case "Archive":
                    {
                        strs[0] = "Archiving";
                        break;
                    }
                case "ImapEnabled":
                    {
                        strs[0] = "IMAP";
                        break;
                    }
                // LitigationHoldDuration only changes the label. Unlike AgeLimitForRetention and
                // PasswordExpiration, it does not cut the value at the first period, so the value
                // appears in whatever form the caller passed.
                case "LitigationHoldEnabled":
                    {
                        strs[0] = "Litigation Hold";
                        break;
                    }
                case "LitigationHoldDuration":
                    {
                        strs[0] = "Litigation Hold Duration(days)";
                        break;
                    }
                case "Retentionurl":
                    {
                        strs[0] = "Retention URL";
                        break;
                    }
                case "RetentionComment":
                    {
                        strs[0] = "Retention Notes";
                        break;
                    }
                case "DeliverToMailboxAndForward":
                    {
                        strs[0] = "Deliver Message to Both Forwarding Address and Mailbox";
                        break;
                    }
                case "ForwardingAddres":
                    {
                        strs[0] = "Forward Email to Following Address";
                        break;
                    }
                // Size limits are relabelled only. Their values keep their original units and
                // formatting, because strs[1] still holds the caller's text from the initial
                // array.
                case "MaxSendSize":
                    {
                        strs[0] = "Maximum Sent Message Size";
                        break;
                    }
                case "MaxRecieveSize":
                    {
                        strs[0] = "Maximum Receive Message Size";
                        break;
                    }
                // Sender-restriction settings appear under several spellings in this switch:
                // AcceptMessagesOnlyFromSendersOrMembers here, and
                // AcceptMessageFromSendersorMembers and AcceptMessageOnlyFromSendersOrMembers
                // later. Each spelling has its own label, so the same kind of setting can appear
                // under different headings depending on which spelling arrives.
                case "AcceptMessagesOnlyFromSendersOrMembers":
                    {
                        strs[0] = "Accept Messages Only From these Senders Or Members";
                        break;
                    }
                case "RejectMessagesOnlyFromSendersorMembers":
                    {
                        strs[0] = "Reject Messages Only From these Senders or Members";
                        break;
                    }
                case "Pin":
                    {
                        strs[0] = "PIN Settings (PIN)";
                        break;
                    }
                case "PinExpired":
                    {
                        strs[0] = "Require the User to Reset Their PIN the First Time They Sign in";
                        break;
                    }
                case "ActiveSyncMailboxPolicy":
                    {
                        strs[0] = "Mobile Device Mailbox Policy";
                        break;
                    }
                case "GrantSendOnBehalfTo":
                    {
                        strs[0] = "Send On Behalf Of";
                        break;
                    }
                // Type is a very general key. Any attribute named exactly "Type" gets the
                // mailbox-conversion label, whatever object it came from, because the switch sees
                // only the name and never the source.
                case "Type":
                    {
                        strs[0] = "Convert to Mailbox Type";
                        break;
                    }
                case "ArchiveName":
                    {
                        strs[0] = "Archive Mailbox Name";
                        break;
                    }
                // MapiEnabled and PopEnabled relabel only. Their values are not translated the way
                // RequireSenderAuthenticationEnabled translates "True" and "False", so a flag
                // shows as its raw text.
                case "MapiEnabled":
                    {
                        strs[0] = "MAPI Enabled";
                        break;
                    }
                case "PopEnabled":
                    {
                        strs[0] = "POP Enabled";
                        break;
                    }
                // PrimarySMTPAddress and EmailAddress further down both produce "Email Address".
                // Output rows from either name therefore share a heading.
                case "PrimarySMTPAddress":
                    {
                        strs[0] = "Email Address";
                        break;
                    }
                case "HiddenFromAddressListsEnabled":
                    {
                        strs[0] = "Hide from address Lists";
                        break;
                    }
                // ManagedBy, like the other list-valued group settings, keeps its value exactly as
                // received. No separator handling is applied here, unlike in the From case.
                case "ManagedBy":
                    {
                        strs[0] = "Owners";
                        break;
                    }
                // This is the first case that rewrites the value as well as the label. strs[1] is
                // replaced only for the three listed strings. Any other value, including null or a
                // different capitalisation, keeps the original text from the initial array.
                case "MemberJoinRestriction":
                    {
                        strs[0] = "Group Member Joining Restriction";
                        // With a null value all comparisons are skipped and strs[1] stays null.
                        // With a non-null value each comparison is exact, so "Open" becomes the
                        // long description while "open" is returned unchanged.
                        if (changeValue != null)
                        {
                            if (changeValue == "Open")
                            {
                                strs[1] = "Open:Anyone can join this group without being approved by group owners";
                            }
                            else if (changeValue == "Close")
                            {
                                // Only the exact text "Close" matches this branch. A value such as
                                // "Closed" fails every comparison and stays as given.
                                strs[1] = "Closed:Member can be added only by the group owners.All requests to join will be rejected  automatically";
                            }
                            else if (changeValue == "Owner Approval")
                            {
                                // The value must equal "Owner Approval", including the single
                                // space. A value written without the space matches none of the
                                // three branches and is returned as is.
                                strs[1] = "Approval Owner Approval:All requests are approved or rejected by the group owners";
                            }
                        }
                        break;
                    }
                // The departure restriction translates only two values, one fewer than the joining
                // restriction above. A value such as "Owner Approval" is passed through unchanged
                // for this attribute.
                case "MemberDepartRestriction":
                    {
                        strs[0] = "Group Members Depart Restriction Settings";
                        if (changeValue != null)
                        {
                            if (changeValue == "Open")
                            {
                                strs[1] = "Open:Anyone can leave this group without being approved by the group owners";
                            }
                            else if (changeValue == "Close")
                            {
                                strs[1] = "Closed:Members can be removed only by the group owners.All requests to leave will be rejected automatically";
                            }
                        }
                        break;
                    }
                // Flag values are compared as the capitalised strings "True" and "False", the form
                // that bool.ToString produces. Lower-case "true" or "false" is not rewritten and
                // comes back as received.
                case "RequireSenderAuthenticationEnabled":
                    {
                        strs[0] = "Requires that all Senders are Authenticated";
                        if (changeValue != null)
                        {
                            if (changeValue == "True")
                            {
                                strs[1] = "Only senders inside my organization";
                            }
                            else if (changeValue == "False")
                            {
                                strs[1] = "Senders inside & outside of my organization";
                            }
                        }
                        break;
                    }
                case "AcceptMessageFromSendersorMembers":
                    {
                        strs[0] = "Accept Message Only From These Senders or Members";
                        break;
                    }
                // ModerationEnabled, ModeratedBy and ByPassModerationFromSendersOrMembers relabel
                // only. Their flag or list values are not translated.
                case "ModerationEnabled":
                    {
                        strs[0] = "Moderator Approval Required to Sent the Message";
                        break;
                    }
                case "ModeratedBy":
                    {
                        strs[0] = "Group Moderators";
                        break;
                    }
                case "ByPassModerationFromSendersOrMembers":
                    {
                        strs[0] = "Senders do not require Message Approvals";
                        break;
                    }
                // Three notification settings are spelled out in full. The backtick characters in
                // the replacement strings are literal text and reach the caller exactly as
                // written.
                case "SendModerationNotifications":
                    {
                        strs[0] = "Moderation Notification Settings";
                        if (changeValue != null)
                        {
                            if (changeValue == "Always")
                            {
                                strs[1] = "Notify All Senders When their Messages aren`t Approved";
                            }
                            else if (changeValue == "Internal")
                            {
                                strs[1] = "Notify Senders in your Organization When Their Messages aren`t Approved";
                            }
                            else if (changeValue == "Never")
                            {
                                strs[1] = "Don`t Notify Anyone when a Message Isn`t Approved";
                            }
                        }
                        break;
                    }
                // Six recipient-type values are translated. A value that names several types in
                // one string, such as "MailboxUsers, MailContacts", equals none of the six and is
                // returned unchanged.
                case "IncludeRecipients":
                    {
                        strs[0] = "Include type of Recipients that will be Members of this Group";
                        if (changeValue != null)
                        {
                            if (changeValue == "AllRecipients")
                            {
                                strs[1] = "All Recipient Types";
                            }
                            else if (changeValue == "MailboxUsers")
                            {
                                strs[1] = "Users With Exchange Mailboxes";
                            }
                            else if (changeValue == "MailUsers")
                            {
                                strs[1] = "Mail Users with External Email Addresses";
                            }
                            else if (changeValue == "Resources")
                            {
                                strs[1] = "Resource Mailboxes";
                            }
                            else if (changeValue == "MailContacts")
                            {
                                strs[1] = "Mail Contacts with External Addresses";
                            }
                            else if (changeValue == "MailGroups")
                            {
                                strs[1] = "Mail-enabled Groups";
                            }
                        }
                        break;
                    }
                // This key contains an apostrophe. Only a name carrying that exact character in
                // that position matches it.
                case "TargetAllMDB's":
                    {
                        strs[0] = "Target All Mailbox Databses";
                        break;
                    }
                case "ExternalEmailAddress":
                    {
                        strs[0] = "External Email Address";
                        break;
                    }
                // This case shares the "Exchange Active Sync" label with ActiveSyncEnabled above.
                case "ActiveSyncIntegrationEnabled":
                    {
                        strs[0] = "Exchange Active Sync";
                        break;
                    }
                // From here to DirectFileAccessOnPrivateComputersEnabled, the cases relabel
                // feature toggles only. A value of "True" is shown as "True" rather than
                // translated into a phrase.
                case "LinkedInEnabled":
                    {
                        strs[0] = "LinkedIn Contact Sync";
                        break;
                    }
                case "InstantMessagingEnabled":
                    {
                        strs[0] = "Instant Messaging";
                        break;
                    }
                case "ContactsEnabled":
                    {
                        strs[0] = "Contacts";
                        break;
                    }
                case "TextMessagingEnabled":
                    {
                        strs[0] = "Text Messaging";
                        break;
                    }
                case "AllowcopycontactsToAddressBook":
                    {
                        strs[0] = "Mobile Device Contact Sync";
                        break;
                    }
                case "UMIntegrationEnabled":
                    {
                        strs[0] = "Unified Messaging";
                        break;
                    }
                case "RemindersAndNotificationsEnabled":
                    {
                        strs[0] = "Reminders and Notifications";
                        break;
                    }
                case "SignaturesEnabled":
                    {
                        strs[0] = "Email Signature";
                        break;
                    }
                case "NotesEnabled":
                    {
                        strs[0] = "Notes";
                        break;
                    }
                case "TasksEnabled":
                    {
                        strs[0] = "Tasks";
                        break;
                    }
                case "RuleEnabled":
                    {
                        strs[0] = "Inbox Rules";
                        break;
                    }
                case "RecoverDeletedItemEnabled":
                    {
                        strs[0] = "Recover Deleted Items";
                        break;
                    }
                case "JournelEnabled":
                    {
                        strs[0] = "Journaling";
                        break;
                    }
                case "CalenderEnabled":
                    {
                        strs[0] = "Calender";
                        break;
                    }
                case "ThemeSelectionEnabled":
                    {
                        strs[0] = "Themes";
                        break;
                    }
                case "PremiumClientEnabled":
                    {
                        strs[0] = "Premium Client";
                        break;
                    }
                case "DirectFileAccessOnPrivateComputersEnabled":
                    {
                        strs[0] = "Direct File Access";
                        break;
                    }
                // Three offline-access values map to single words. "AllComputers" becomes
                // "Always", "NoComputers" becomes "Never" and "PrivateComputersOnly" becomes
                // "Private Computer". Any other value stays unchanged.
                case "AllowOfflineOn":
                    {
                        strs[0] = "Enable Offline Access";
                        if (changeValue != null)
                        {
                            if (changeValue == "NoComputers")
                            {
                                strs[1] = "Never";
                            }
                            else if (changeValue == "AllComputers")
                            {
                                strs[1] = "Always";
                            }
                            else if (changeValue == "PrivateComputersOnly")
                            {
                                strs[1] = "Private Computer";
                            }
                        }
                        break;
                    }
                case "SourceMailboxes":
                    {
                        strs[0] = "Search These  Mailboxes Only";
                        break;
                    }
                // Only "Defer" is translated into a sentence. Any other error action keeps its raw
                // text in strs[1].
                case "RuleErrorAction":
                    {
                        strs[0] = "Rule Error Action";
                        if (changeValue != null)
                        {
                            if (changeValue == "Defer")
                            {
                                strs[1] = "Defer the Message if Rule Processing Doesn`t Complete";
                            }
                        }
                        break;
                    }
                // Transport-rule properties start here and continue, with interruptions, through
                // the rule-condition cases further down. Most of them relabel only.
                case "SetAuditSeverity":
                    {
                        strs[0] = "Audit This Rule With Severity Level";
                        break;
                    }
                // ModerateMessageByUser gets a short label that reads as the start of a sentence.
                // The value, left untouched, completes it when the two are shown together.
                case "ModerateMessageByUser":
                    {
                        strs[0] = "The Sender is";
                        break;
                    }
                // This case reformats the value without checking for null, so it needs a non-null
                // value: Replace on null throws NullReferenceException. Every semicolon gains a
                // following space, so "A;B;C" becomes "A; B; C". A value that already contains ";
                // " gains a second space, so "A; B" becomes "A;  B".
                case "From":
                    {
                        strs[0] = "Apply Rule If Sender is";
                        strs[1] = changeValue.Replace(";", "; ");
                        break;
                    }
                case "DlpPolicy":
                    {
                        strs[0] = "Add to DLP Policy";
                        break;
                    }
                case "StopRuleProcessing":
                    {
                        strs[0] = "Stop Processing More Rules";
                        break;
                    }
                case "SenderAddressLocation":
                    {
                        strs[0] = "Match Sender Address in Message";
                        break;
                    }
                // Mode is matched by its bare name, so any attribute called "Mode" gets the
                // rule-mode label. Of its values, only "AuditandNotify" and "Audit" are
                // translated, each compared exactly as written.
                case "Mode":
                    {
                        strs[0] = "Rule Mode";
                        if (changeValue != null)
                        {
                            if (changeValue == "AuditandNotify")
                            {
                                strs[1] = "Test With Policy Tips";
                            }
                            else if (changeValue == "Audit")
                            {
                                strs[1] = "Test Without Policy Tips";
                            }
                        }
                        break;
                    }
                case "NotifySender":
                    {
                        strs[0] = "Notify the Sender";
                        break;
                    }
                // ExpiryDate and ActivationDate relabel only. Their dates keep the text format in
                // which they arrived.
                case "ExpiryDate":
                    {
                        strs[0] = "Deactivate this Rule on";
                        break;
                    }
                case "GenerateIncidentReport":
                    {
                        strs[0] = "Generate Incident Report";
                        break;
                    }
                case "ActivationDate":
                    {
                        strs[0] = "Activate this Rule on";
                        break;
                    }
                // Only "NotInOrganisation" is rewritten, matched with that exact spelling. Any
                // other scope value passes through unchanged.
                case "SentToScope":
                    {
                        strs[0] = "Sent Scope";
                        if (changeValue != null)
                        {
                            if (changeValue == "NotInOrganisation")
                            {
                                strs[1] = "Outside the Organisation";
                            }
                        }
                        break;
                    }
                case "IncidentReportContent":
                    {
                        strs[0] = "Incident Report  Content";
                        break;
                    }
                case "RetentionPolicyTagLinks":
                    {
                        strs[0] = "Retention Policy Tag";
                        break;
                    }
                // Retention, RetentionAction and RetentionEnabled are separate keys. The bare name
                // "Retention" gets only a label, and its value is left as received.
                case "Retention":
                    {
                        strs[0] = "Policy tag";
                        break;
                    }
                // Only the two listed retention actions are translated. Any other action value is
                // returned as received.
                case "RetentionAction":
                    {
                        strs[0] = "Retention Action";
                        if (changeValue != null)
                        {
                            if (changeValue == "PermanentlyDelete")
                            {
                                strs[1] = "Permanently Delete";
                            }
                            else if (changeValue == "MoveToArchive")
                            {
                                strs[1] = "Move To Archive";
                            }
                        }
                        break;
                    }
                // RetentionEnabled renders "False" as "Never" and "True" as an age-based phrase.
                // The value column therefore reads as a retention period rather than a flag.
                case "RetentionEnabled":
                    {
                        strs[0] = "Retention Period";
                        if (changeValue != null)
                        {
                            if (changeValue == "False")
                            {
                                strs[1] = "Never";
                            }
                            else if (changeValue == "True")
                            {
                                strs[1] = "If Reached the Specified Age(In Days)";
                            }
                        }
                        break;
                    }
                // Only the text before the first period is kept. For example, "30.00:00:00" splits
                // into "30" and "00:00:00", so the value becomes "30". A value with no period,
                // such as "Unlimited", comes back whole because Split returns a one-element array.
                // Split never returns an empty array, so First always has an element, but a null
                // value throws before Split runs.
                case "AgeLimitForRetention":
                    {
                        strs[0] = "Age Limit for Retention(in days)";
                        strs[1] = changeValue.Split('.').First();
                        break;
                    }
                case "JournalEmailAddress":
                    {
                        strs[0] = "Send Journal Report to";
                        break;
                    }
                // Scope is matched by its bare name, so every attribute named "Scope" gets this
                // label and the Internal, External and Global translations. Any other scope text
                // passes through.
                case "Scope":
                    {
                        strs[0] = "Scope";
                        if (changeValue != null)
                        {
                            if (changeValue == "Internal")
                            {
                                strs[1] = "Internal Message Only";
                            }
                            else if (changeValue == "External")
                            {
                                strs[1] = "External Message Only";
                            }
                            else if (changeValue == "Global")
                            {
                                strs[1] = "All Messages";
                            }
                        }
                        break;
                    }
                // Recipient and Name map to the same text they already have. Listing them fixes
                // the label explicitly instead of leaving it to whatever SplitCamelCase returns in
                // the default branch.
                case "Recipient":
                    {
                        strs[0] = "Recipient";
                        break;
                    }
                case "Name":
                    {
                        strs[0] = "Name";
                        break;
                    }
                case "TargetAutodiscoverEpr":
                    {
                        strs[0] = "Autodiscover Endpoint";
                        break;
                    }
                case "FreeBusyAccessEnabled":
                    {
                        strs[0] = "Enable Calender Free/Busy Information Sharing";
                        break;
                    }
                // Unlike the other value cases, this one compares against the empty string rather
                // than null. An empty value becomes the organisation-wide phrase. Any other value,
                // null included, takes the first branch, where string.Concat treats null as empty.
                // So null yields "Specific Security group " with nothing after it, while "G1"
                // yields "Specific Security group G1".
                case "FreeBusyAccessScope":
                    {
                        strs[0] = "Share Calender Free/Busy Information For";
                        if (changeValue != "")
                        {
                            strs[1] = string.Concat("Specific Security group ", changeValue);
                        }
                        else
                        {
                            strs[1] = "Everyone in your Organization";
                        }
                        break;
                    }
                case "DomainNames":
                    {
                        strs[0] = "Domains To Share With ";
                        break;
                    }
                case "TargetApplicationUri":
                    {
                        strs[0] = "Application URI";
                        break;
                    }
                // Only two access levels are translated. Any other level passes through unchanged.
                case "FreeBusyAccessLevel":
                    {
                        strs[0] = "Free Busy Access Level";
                        if (changeValue != null)
                        {
                            if (changeValue == "AvailabilityOnly")
                            {
                                strs[1] = "Calender Free/Busy Information with Time Only";
                            }
                            else if (changeValue == "LimitedDetails")
                            {
                                strs[1] = "Calender Free/Busy Information with Time ,Subject, and Location";
                            }
                        }
                        break;
                    }
                case "OrganizationApp":
                    {
                        strs[0] = "Organization App";
                        break;
                    }
                // Three add-in default states are translated, each compared exactly.
                // "AlwaysEnabled" must arrive with no space or different capitalisation to be
                // rewritten.
                case "DefaultStateForUser":
                    {
                        strs[0] = "Specify User Default";
                        if (changeValue != null)
                        {
                            if (changeValue == "Enabled")
                            {
                                strs[1] = "Optional,Enabled By default";
                            }
                            else if (changeValue == "Disabled")
                            {
                                strs[1] = "Optional,Disabled By default";
                            }
                            else if (changeValue == "AlwaysEnabled")
                            {
                                strs[1] = "Mandatory,Always Enabled.User Cannot Disable this Add-in";
                            }
                        }
                        break;
                    }
                // Malware-filter settings run from here to CustomAlertText. The order of cases has
                // no effect on the result because every key is distinct. A new key can go
                // anywhere, but repeating an existing case label is a compile error.
                case "CustomInternalBody":
                    {
                        strs[0] = "Message From Internal Sender(Message)";
                        break;
                    }
                case "InternalSenderAdminAddress":
                    {
                        strs[0] = "Notify Administrator About Undelivered Message From Internal Senders  on this Email Address";
                        break;
                    }
                case "FileTypes":
                    {
                        strs[0] = "Emails With Attachment of Filtered File Types Will Trigger the Malware Detection Response(Recommended)";
                        break;
                    }
                case "EnableExternalSenderNotifications":
                    {
                        strs[0] = "Notify External Senders";
                        break;
                    }
                // Action is another bare key, so any attribute named exactly "Action" gets the
                // malware-response label. Its value is not translated here. The DeleteMessage and
                // DeleteAttachment cases below match only when the attribute name itself is one of
                // those words.
                case "Action":
                    {
                        strs[0] = "Malware Detection Response";
                        break;
                    }
                case "DeleteMessage":
                    {
                        strs[0] = "Delete the Entire Message";
                        break;
                    }
                case "DeleteAttachmentAndUseDefaultAlertText":
                    {
                        strs[0] = "Delete All Attachments and Use Default Alert Text";
                        break;
                    }
                case "DeleteAttachmentAndUseCustomAlertText":
                    {
                        strs[0] = "Delete All Attachments and Use Custom Alert Text";
                        break;
                    }
                case "CustomExternalSubject":
                    {
                        strs[0] = "Message From External Senders(Subject)";
                        break;
                    }
                case "CustomFromAddress":
                    {
                        strs[0] = "Customize Notifications(From Address)";
                        break;
                    }
                // AdminDisplayName is labelled "Description". That heading differs from the name,
                // so the original attribute cannot be recovered by splitting the label.
                case "AdminDisplayName":
                    {
                        strs[0] = "Description";
                        break;
                    }
                case "CustomInternalSubject":
                    {
                        strs[0] = "Message From Internal Senders(Subject)";
                        break;
                    }
                case "ExternalSenderAdminAddress":
                    {
                        strs[0] = "Notify Administrator About Undelivered Message From External Senders  on this Email Address";
                        break;
                    }
                case "EnableInternalSenderAdminNotifications":
                    {
                        strs[0] = "Notify Administrator About Undelivered Message From Internal Senders";
                        break;
                    }
                case "CustomFromName":
                    {
                        strs[0] = "Customize Notifications(From Name)";
                        break;
                    }
                case "EnableExternalSenderAdminNotifications":
                    {
                        strs[0] = "Notify Administrator About Undelivered Message From External Senders";
                        break;
                    }
                // CustomNotifications and the notification-text cases around it keep their values,
                // including any message body text, exactly as received.
                case "CustomNotifications":
                    {
                        strs[0] = "Use Customized Notification Text";
                        break;
                    }
                case "EnableInternalSenderNotification":
                    {
                        strs[0] = "Notify Internal Senders";
                        break;
                    }
                case "CustomExternalBody":
                    {
                        strs[0] = "Message From External Senders(Message)";
                        break;
                    }
                case "CustomAlertText":
                    {
                        strs[0] = "Custom Alert Text";
                        break;
                    }
                // Each ExceptIf name has its own case. The switch does not derive an exception
                // label from the base name, so a new condition needs both its plain and its
                // ExceptIf key listed.
                case "SentTo":
                    {
                        strs[0] = "Sent To";
                        break;
                    }
                case "ExceptIfSentTo":
                    {
                        strs[0] = "Except if Sent To";
                        break;
                    }
                case "SentToMemberOf":
                    {
                        strs[0] = "Sent To Member Of";
                        break;
                    }
                case "ExceptIfSentTomemberOf":
                    {
                        strs[0] = "Except If Sent to Mmeber Of";
                        break;
                    }
                case "ExceptIfRecipientDomainIs":
                    {
                        strs[0] = "Except If Recipient Domain Is";
                        break;
                    }
                case "RecipientDomainIs":
                    {
                        strs[0] = "The Recipient Domain is";
                        break;
                    }
                // Spam-filter settings run from here through MarkAsSpamFormTagsInHtml. List-valued
                // settings such as IP or domain lists keep their raw text, so any separators in
                // the value appear as received.
                case "IPBlockList":
                    {
                        strs[0] = "IP Block List";
                        break;
                    }
                case "IPAllowList":
                    {
                        strs[0] = "IP Allow List";
                        break;
                    }
                case "EnableSafeList":
                    {
                        strs[0] = "Enable Safe List";
                        break;
                    }
                case "LanguageBlockList":
                    {
                        strs[0] = "Filter Email Messages Written in following Languages";
                        break;
                    }
                case "AllowedSenderDomains":
                    {
                        strs[0] = "Allow Domain List";
                        break;
                    }
                case "TestModeAction":
                    {
                        strs[0] = "Test Mode Option";
                        break;
                    }
                case "MarkAsSpamBulkMail":
                    {
                        strs[0] = "Mark Bulk Email as Spam";
                        break;
                    }
                case "BlockedSenderDomains":
                    {
                        strs[0] = "Blocked Domains List";
                        break;
                    }
                case "AllowSenders":
                    {
                        strs[0] = "Allow Senders  List";
                        break;
                    }
                case "BlockedSenders":
                    {
                        strs[0] = "Blocked Senders List";
                        break;
                    }
                case "BulkThreshold":
                    {
                        strs[0] = "Bulk Threshold";
                        break;
                    }
                case "AddXheaderValue":
                    {
                        strs[0] = "Add this X-Header Text";
                        break;
                    }
                case "QuarantineRetentionPeriod":
                    {
                        strs[0] = "Quarantine Retain Spam for(Days)";
                        break;
                    }
                // HighConfidenceSpamAction and SpamAction relabel only. Their action values are
                // not translated the way RetentionAction translates its values.
                case "HighConfidenceSpamAction":
                    {
                        strs[0] = "High Confidence Spam";
                        break;
                    }
                case "RegionBlockList":
                    {
                        strs[0] = "Filter Email Messages Sent From Following Countries or Regions";
                        break;
                    }
                case "SpamAction":
                    {
                        strs[0] = "Spam";
                        break;
                    }
                case "ModifySubjectValue":
                    {
                        strs[0] = "Prepend Subject Line With This Text";
                        break;
                    }
                case "RedirectToRecipients":
                    {
                        strs[0] = "Redirect To this Email Address";
                        break;
                    }
                case "EnableLanguageBlockLists":
                    {
                        strs[0] = "Language Block Lists";
                        break;
                    }
                case "EnableRegionBlockList":
                    {
                        strs[0] = "Region Block List";
                        break;
                    }
                case "MarkAsSpamFramesInHtml":
                    {
                        strs[0] = "Mark As Spam(Frame Or Iframe Tags in HTML)";
                        break;
                    }
                case "IncreaseScoreWithImageLinks":
                    {
                        strs[0] = "Mark As Spam(Image Links to Remote Sites)";
                        break;
                    }
                case "MarkAsSpamSpfRecordHardFail":
                    {
                        strs[0] = "Mark As Spam(Spf Record:Hard Fails)";
                        break;
                    }
                case "MarkAsSpamWebBugsInHtml":
                    {
                        strs[0] = "Mark As Spam(Web Bugs in HTML)";
                        break;
                    }
                case "IncreaseScoreWithBizOrInfoUrls":
                    {
                        strs[0] = "Increase Spam Score(URL to .biz or.info Websites)";
                        break;
                    }
                case "MarkAsSpamEmptyMessages":
                    {
                        strs[0] = "Mark As Spam(Empty Messages)";
                        break;
                    }
                case "MarkAsSpamJavaScriptInHtml":
                    {
                        strs[0] = "Mark As Spam(JavaScript or VBScript in HTML)";
                        break;
                    }
                case "MarkAsSpamNdrBackscatter":
                    {
                        strs[0] = "Mark As Spam(NDR Backscatter)";
                        break;
                    }
                case "IncreaseScoreWithRedirectToOtherPort":
                    {
                        strs[0] = "Increase Spam Score(URL Redirect to Other Port)";
                        break;
                    }
                case "MarkAsSpamEmbedTagsInHtml":
                    {
                        strs[0] = "Mark As Spam(Embed Tags in HTML)";
                        break;
                    }
                case "MarkAsSpamObjectTagsInHtml":
                    {
                        strs[0] = "Mark As Spam(Object Tags in HTML)";
                        break;
                    }
                case "MarkAsSpamSensitiveWordList":
                    {
                        strs[0] = "Mark As Spam(Apply Sensitive Word List)";
                        break;
                    }
                // This key and MarkAsSpamNdrBackscatter above differ only in the capitalisation of
                // one letter. Because matching is case-sensitive, each needs its own case, and
                // both give the same label.
                case "MarkAsSpamNdrBackScatter":
                    {
                        strs[0] = "Mark As Spam(NDR Backscatter)";
                        break;
                    }
                case "MarkAsSpamFromAddressAuthFail":
                    {
                        strs[0] = "Mark As Spam(Conditional Sender ID Filtering:Hard Fail)";
                        break;
                    }
                case "MarkAsSpamFormTagsInHtml":
                    {
                        strs[0] = "Mark As Spam(Form Tags in HTML)";
                        break;
                    }
                // HostedOutBoundSpam and NotifyOutboundSpam produce sentence-length labels, while
                // BccSuspiciousOutboundMail and NotifyOutboundSpamRecipients give shorter
                // address-field labels. All four return their values unchanged.
                case "HostedOutBoundSpam":
                    {
                        strs[0] = "Send A Copy of all Suspicious Outbound Email Message to Email Address or Addresses";
                        break;
                    }
                case "NotifyOutboundSpam":
                    {
                        strs[0] = "Send A Notification to the Email Address or Addresses When A Sender is Blocked For Sending Outbound Spam";
                        break;
                    }
                case "BccSuspiciousOutboundMail":
                    {
                        strs[0] = "Suspicious Email Message Delivery Email address";
                        break;
                    }
                case "NotifyOutboundSpamRecipients":
                    {
                        strs[0] = "Outbound Spam Notification Email Address";
                        break;
                    }
                // Rule-condition labels begin here, and most of them start with "Apply". The
                // condition's argument, such as a word list, pattern or address, stays as raw text
                // in strs[1].
                case "HasSenderOverride":
                    {
                        strs[0] = "Apply Rule If Sender Has Overriden the Policy Tip";
                        break;
                    }
                case "FromMemberOf":
                    {
                        strs[0] = "Apply Rule If Sender is Member of";
                        break;
                    }
                case "SenderADAttributeContainsWords":
                    {
                        strs[0] = "Apply This Rule If Sender`s Specified Properties include any of these words";
                        break;
                    }
                case "SenderDomainIs":
                    {
                        strs[0] = "Apply This Rule If Sender`s Domain is";
                        break;
                    }
                case "FromAddressMatchesPatterns":
                    {
                        strs[0] = "Apply This Rule If Sender Address Matches";
                        break;
                    }
                case "SenderInRecipientList":
                    {
                        strs[0] = "Apply This Rule If Sender is on a Recipient`s List";
                        break;
                    }
                case "SenderADAttributeMatchesPatterns":
                    {
                        strs[0] = "Apply This Rule If Sender`s Specified Properties matches these text patterns";
                        break;
                    }
                case "SenderIpRange":
                    {
                        strs[0] = "Apply This Rule If Sender`s IP Address is in Range";
                        break;
                    }
                case "FromScope":
                    {
                        strs[0] = "Apply This Rule If Sender is Located";
                        break;
                    }
                case "FromAddressContainsWords":
                    {
                        strs[0] = "Apply This Rule If Sender Address Includes";
                        break;
                    }
                case "Apply This Rule If Sender Address Includes":
                    {
                        strs[0] = "";
                        break;
                    }
                case "RecipientADAttributeContainsWords":
                    {
                        strs[0] = "Apply This Rule If Recipient`s Specified Properties include any of these words";
                        break;
                    }
                case "RecipientAddressMatchesPatterns":
                    {
                        strs[0] = "Apply This Rule If Recipient Address Matches";
                        break;
                    }
                case "RecipientInSenderList":
                    {
                        strs[0] = "Apply This Rule If Recipient is on a Sender`s List";
                        break;
                    }
                case "RecipientADAttributeMatchesPatterns":
                    {
                        strs[0] = "Apply This Rule If Recipient`s Specified Properties matches these text patterns";
                        break;
                    }
                case "RecipientAddressContainsWords":
                    {
                        strs[0] = "Apply This Rule If Recipient Address Includes";
                        break;
                    }
                case "SubjectMatchesPattern":
                    {
                        strs[0] = "Apply Rule If Subject  Matches";
                        break;
                    }
                case "SubjectContainWords":
                    {
                        strs[0] = "Apply Rule If Subject  Includes";
                        break;
                    }
                case "SubjectOrBodyMatchesPatterns":
                    {
                        strs[0] = "Apply Rule If Subject or Body Matches";
                        break;
                    }
                case "SubjectOrBodyContainWords":
                    {
                        strs[0] = "Apply Rule If Subject or Body Includes";
                        break;
                    }
                case "AttachmentExtensionMatchesWords":
                    {
                        strs[0] = "Apply Rule If Any Attachment`s File Extension Matches";
                        break;
                    }
                case "AttachmentMatchesPattern":
                    {
                        strs[0] = "Apply Rule If Any Attachment`s Content Matches";
                        break;
                    }
                case "AttachmentContainWords":
                    {
                        strs[0] = "Apply Rule If Any Attachment`s Content Includes";
                        break;
                    }
                case "AttachmentProcessingLimitExceeded":
                    {
                        strs[0] = "The Message Didn`t Complete Scanning";
                        break;
                    }
                case "AttachmentPropertyContainsWords":
                    {
                        strs[0] = "Apply Rule If Any Attachment Has these Properties Including any of these words";
                        break;
                    }
                case "AttachmentMatchesPatterns":
                    {
                        strs[0] = "Apply Rule If Any Attachment`s File Name Matches";
                        break;
                    }
                // Size conditions keep the value as given, so any unit text in the input is shown
                // unchanged. The label itself names no unit.
                case "AttachmentSizeOver":
                    {
                        strs[0] = "Apply Rule If Any Attachment is Greater Than or Equal to";
                        break;
                    }
                case "AttachmentHasExecutableContent":
                    {
                        strs[0] = "Apply Rule If Any Attachment Has Executable Content";
                        break;
                    }
                case "AttachmentIsUnsupported":
                    {
                        strs[0] = "Apply Rule If Any Attachment Content Cannot be Inspected";
                        break;
                    }
                case "AttachmentIsPasswordProtected":
                    {
                        strs[0] = "Apply Rule If Any Attachment is Password Protected";
                        break;
                    }
                case "AnyOfRecipientAddressMatchesPattern":
                    {
                        strs[0] = "Apply Rule If Any Recipient Address Matches";
                        break;
                    }
                case "AnyOfRecipientAddressContainWords":
                    {
                        strs[0] = "Apply Rule If Any Recipient Address Includes";
                        break;
                    }
                case "AnyOfToCcHeaderMemberOf":
                    {
                        strs[0] = "Apply Rule If The To and Cc Box Contains a Member Of";
                        break;
                    }
                case "AnyOfToCcHeader":
                    {
                        strs[0] = "Apply Rule If The To and Cc Box Contains";
                        break;
                    }
                case "ContentCharacterSetContainsWords":
                    {
                        strs[0] = "Apply Rule If The Message character Set Name Includes Any of These Words";
                        break;
                    }
                case "AnyOfCcHeader":
                    {
                        strs[0] = "Apply Rule If The Cc Box Contains";
                        break;
                    }
                case "AnyOfToHeaderMemberOf":
                    {
                        strs[0] = "Apply Rule If The To Box Contains a Member Of";
                        break;
                    }
                case "AnyOfCcHeaderMemberOf":
                    {
                        strs[0] = "Apply Rule If The Cc Box Contains a Member Of";
                        break;
                    }
                case "AnyOfToHeader":
                    {
                        strs[0] = "Apply Rule If The To Box Contains";
                        break;
                    }
                case "MessageSizeOver":
                    {
                        strs[0] = "Apply Rule If The Message Size is Greater Than or Equal to";
                        break;
                    }
                case "MessageContainsDataClassifications":
                    {
                        strs[0] = "Apply Rule If The Message Contains Any of These Sensitive Information Types";
                        break;
                    }
                case "ManagerAddresses":
                    {
                        strs[0] = "Apply Rule If The Manager of the Sender or recipient is";
                        break;
                    }
                // BetweenMemberOf1 and BetweenMemberOf2 receive the same label. The two parts of
                // this condition appear under one heading and differ only in their values.
                case "BetweenMemberOf2":
                    {
                        strs[0] = "Apply Rule If The Message is Between Members of These Groups";
                        break;
                    }
                case "BetweenMemberOf1":
                    {
                        strs[0] = "Apply Rule If The Message is Between Members of These Groups";
                        break;
                    }
                case "SenderManagementRelationship":
                    {
                        strs[0] = "Apply Rule If The Sender is One of the Recipient`s";
                        break;
                    }
                case "ManagerForEvaluatedUser":
                    {
                        strs[0] = "Apply Rule If The Sender`s and Any Recipient`s Property Compare As";
                        break;
                    }
                // HeaderMatchesMessageHeader and HeaderMatchesPattern both map to the same
                // "Matches" label. HeaderContainsWords and HeaderContainsMessageHeader give labels
                // that differ only in capitalisation.
                case "HeaderMatchesMessageHeader":
                    {
                        strs[0] = "Apply Rule If The Message header Matches";
                        break;
                    }
                case "HeaderContainsWords":
                    {
                        strs[0] = "Apply Rule If The Message header includes";
                        break;
                    }
                case "HeaderMatchesPattern":
                    {
                        strs[0] = "Apply Rule If The Message header Matches";
                        break;
                    }
                // SCLOver relabels only, and the threshold value is returned as received.
                case "SCLOver":
                    {
                        strs[0] = "Apply Rule If The Message Has an SCL Greater Than or Equal To";
                        break;
                    }
                case "HeaderContainsMessageHeader":
                    {
                        strs[0] = "Apply Rule If The Message Header Includes";
                        break;
                    }
                // The importance and message-type values for these conditions are not translated
                // and appear as raw text.
                case "WithImportance":
                    {
                        strs[0] = "Apply Rule If The Message Importance is Set to";
                        break;
                    }
                case "MessageTypeMatches":
                    {
                        strs[0] = "Apply Rule If The Message Type is";
                        break;
                    }
                case "HasNoClassification":
                    {
                        strs[0] = "Apply Rule If The Message  isn`t Marked with Any Classifications";
                        break;
                    }
                // Domain and remote-domain settings follow. Flag values such as TNEFEnabled or
                // AutoForwardEnabled are left as raw text, so "True" is shown as "True".
                case "MatchSubDomains":
                    {
                        strs[0] = "Accept Mail From All Subdomains";
                        break;
                    }
                case "DomainType":
                    {
                        strs[0] = "Domain type";
                        break;
                    }
                case "TNEFEnabled":
                    {
                        strs[0] = "Use Rich Text Format";
                        break;
                    }
                case "AutoForwardEnabled":
                    {
                        strs[0] = "Allow Automatic Forwarding";
                        break;
                    }
                case "DeliveryReportEnabled":
                    {
                        strs[0] = "Allow Delivery Reports";
                        break;
                    }
                case "NDREnabled":
                    {
                        strs[0] = "Allow Non Delivery Reports";
                        break;
                    }
                case "NonMimeCharacterSet":
                    {
                        strs[0] = "Non-Mime Character Set";
                        break;
                    }
                case "CharacterSet":
                    {
                        strs[0] = "MIME Character Set";
                        break;
                    }
                case "MeetingForwardNotificationEnabled":
                    {
                        strs[0] = "Allow Meeting Forward Notifications";
                        break;
                    }
                // Three out-of-office reply types are translated. Other values, including combined
                // ones, pass through unchanged.
                case "AllowedOOFType":
                    {
                        strs[0] = "Out Of Office Automatic Replies Type";
                        if (changeValue != null)
                        {
                            if (changeValue == "External")
                            {
                                strs[1] = "Allow Only External Out of Office Replies";
                            }
                            else if (changeValue == "ExternalLegacy")
                            {
                                strs[1] = "Allow External and Legacy Out of Office Replies";
                            }
                            else if (changeValue == "Internal")
                            {
                                strs[1] = "Allow Internal Out of Office replies";
                            }
                        }
                        break;
                    }
                case "AutoReplyEnabled":
                    {
                        strs[0] = "Allow Automatic Replies";
                        break;
                    }
                case "UseMXRecord":
                    {
                        strs[0] = "Use the MX Record Associated with the Partner`s Domain";
                        break;
                    }
                case "TestMode":
                    {
                        strs[0] = "Test Mode";
                        break;
                    }
                case "CloudServicesMailEnabled":
                    {
                        strs[0] = "Retain Internal Exchange Email Header";
                        break;
                    }
                // Enabled is a bare key, so every attribute named exactly "Enabled" gets the label
                // "Turn it On", whatever its source.
                case "Enabled":
                    {
                        strs[0] = "Turn it On";
                        break;
                    }
                case "AllAcceptedDomains":
                    {
                        strs[0] = "All Accepted Domain";
                        break;
                    }
                case "RouteAllMessagesViaOnPremises":
                    {
                        strs[0] = "Route All Message Via On Premises";
                        break;
                    }
                case "RecipientDomains":
                    {
                        strs[0] = "Use The Connector Only When Email Message are Sent to these Domains";
                        break;
                    }
                // For connector settings, values such as SmartHosts and RecipientDomains are lists
                // but are not reformatted. Only the From case inserts spaces after semicolons.
                case "ConnectorType":
                    {
                        strs[0] = "Connector Type";
                        break;
                    }
                case "TlsDomain":
                    {
                        strs[0] = "TLS Domain";
                        break;
                    }
                case "SmartHosts":
                    {
                        strs[0] = "Route Email through these Smart Hosts";
                        break;
                    }
                case "LinkForModifiedConnector":
                    {
                        strs[0] = "Link For Modified Connector";
                        break;
                    }
                case "ConnectorSource":
                    {
                        strs[0] = "Connector Source";
                        break;
                    }
                case "TlsSettings":
                    {
                        strs[0] = "TLS Settings";
                        break;
                    }
                case "IsTransportRuleScoped":
                    {
                        strs[0] = "Is Transport Rule Scoped";
                        break;
                    }
                case "Recipients":
                    {
                        strs[0] = "Use the Partner Domain Email Address to Validate The Connector";
                        break;
                    }
                case "DefaultAccessLevel":
                    {
                        strs[0] = "Connection Settings";
                        break;
                    }
                // Mobile-device access and policy settings follow. Numeric limits such as
                // MinPasswordLength or MaxPasswordFailedAttempts come back as received.
                case "UserMailInsert":
                    {
                        strs[0] = "Text to Include in Message Sent to Users Whose Mobile Device is in Quarantine,Blocked,or in Process of Being Identified";
                        break;
                    }
                case "AdminMailRecipients":
                    {
                        strs[0] = "Quarantine Notification Email Messages";
                        break;
                    }
                case "IsDefault":
                    {
                        strs[0] = "This Is Default Policy";
                        break;
                    }
                case "AllowNonProvisionableDevices":
                    {
                        strs[0] = "Allow Mobile Device that Don`t Fully Support These Policies to Synchronize";
                        break;
                    }
                case "MinPasswordComplexCharacters":
                    {
                        strs[0] = "Password must include this many character Sets";
                        break;
                    }
                case "AllowSimplePassword":
                    {
                        strs[0] = "Allow Simple Password";
                        break;
                    }
                case "AlphanumericPasswordRequired":
                    {
                        strs[0] = "Require an Alphanumeric Password";
                        break;
                    }
                case "MaxInactivityTimeLock":
                    {
                        strs[0] = "Require Sign-in After The Device has been Inactive For(Minutes)";
                        break;
                    }
                case "MaxPasswordFailedAttempts":
                    {
                        strs[0] = "Number of Sign-in Failures Before Device is Wiped";
                        break;
                    }
                case "MinPasswordLength":
                    {
                        strs[0] = "Minimum Password Length";
                        break;
                    }
                case "PasswordEnabled":
                    {
                        strs[0] = "Require a Password";
                        break;
                    }
                case "RequireDeviceEncryption":
                    {
                        strs[0] = "Require Encryption on Device";
                        break;
                    }
                // Like AgeLimitForRetention, PasswordExpiration keeps only the part before the
                // first period and needs a non-null value. For example, "90.00:00:00" becomes
                // "90", while "Unlimited" is returned whole.
                case "PasswordExpiration":
                    {
                        strs[0] = "Enforce Password LIfetime (Days)";
                        strs[1] = changeValue.Split('.').First();
                        break;
                    }
                case "PasswordHistory":
                    {
                        strs[0] = "Password Recycle Count";
                        break;
                    }
                // For public-folder quotas and limits, IssueWarningQuota, MaxItemSize and
                // ProhibitPostQuota relabel only. Any unit text in the value stays, even though
                // the labels state MB.
                case "IssueWarningQuota":
                    {
                        strs[0] = "Issue Warning at(MB)";
                        break;
                    }
                // This uses the same first-period split as the other day-count cases, so
                // "7.00:00:00" becomes "7". A null value throws before Split runs.
                case "AgeLimit":
                    {
                        strs[0] = "Age Limit For Folder Content(Days)";
                        strs[1] = changeValue.Split('.').First();
                        break;
                    }
                case "PerUserReadStateEnabled":
                    {
                        strs[0] = "Maintain Per User Read and Unread Information for This Public Folder";
                        break;
                    }
                // The result matches the other day-count cases: "14.00:00:00" becomes "14", and a
                // value with no period is kept whole. A null value throws before Split runs.
                case "RetainDeletedItemsFor":
                    {
                        strs[0] = "Retain Deleted Items for(Days)";
                        strs[1] = changeValue.Split('.').First().ToString();
                        break;
                    }
                case "MaxItemSize":
                    {
                        strs[0] = "Maximum Item Size(MB)";
                        break;
                    }
                case "ProhibitPostQuota":
                    {
                        strs[0] = "Prohibit Post at(MB)";
                        break;
                    }
                // AccessRights is labelled as a folder permission for any attribute with this
                // exact name. The rights value is not translated.
                case "AccessRights":
                    {
                        strs[0] = "Folder Permission";
                        break;
                    }
                case "AcceptMessageOnlyFromSendersOrMembers":
                    {
                        strs[0] = "Accept Message From";
                        break;
                    }
                // MaxReceiveSize and the earlier MaxRecieveSize case produce the same label, so
                // either spelling of the name ends up under one heading.
                case "MaxReceiveSize":
                    {
                        strs[0] = "Maximum Receive Message Size";
                        break;
                    }
                case "RejectMessagesFromSendersOrMembers":
                    {
                        strs[0] = "Reject Message From";
                        break;
                    }
                // EmailAddress shares the label "Email Address" with PrimarySMTPAddress above.
                case "EmailAddress":
                    {
                        strs[0] = "Email Address";
                        break;
                    }
                // Unified-messaging dial-plan settings start here. Access codes, prefixes and
                // number formats are shown exactly as received.
                case "CountryOrRegionCode":
                    {
                        strs[0] = "Country/Region Code";
                        break;
                    }
                case "InCountryOrRegionNumberFormat":
                    {
                        strs[0] = "Country/Region Number Format";
                        break;
                    }
                case "InternationalAccessCode":
                    {
                        strs[0] = "International Access Code";
                        break;
                    }
                case "OutsideLineAccessCode":
                    {
                        strs[0] = "Outside Line Access Code";
                        break;
                    }
                case "InternationalNumberFormat":
                    {
                        strs[0] = "International Number Format";
                        break;
                    }
                case "InfoAnnouncementFilename":
                    {
                        strs[0] = "Informational Announcement File Name";
                        break;
                    }
                case "NationalNumberPrefix":
                    {
                        strs[0] = "National Number Prefix";
                        break;
                    }
                case "NumberingPlanFormats":
                    {
                        strs[0] = "Number Formats for Incoming Calls within the Same Dial Plan";
                        break;
                    }
                case "InfoAnnouncementEnabled":
                    {
                        strs[0] = "Informational Announcement";
                        break;
                    }
                // List values such as AccessTelephoneNumbers and NumberingPlanFormats are not
                // split or spaced. Their separators appear as in the input.
                case "AccessTelephoneNumbers":
                    {
                        strs[0] = "Outlook Voice Access Numbers";
                        break;
                    }
                case "DialByNamePrimary":
                    {
                        strs[0] = "Primary way to Search for Names";
                        break;
                    }
                case "MaxCallDuration":
                    {
                        strs[0] = "Maximum Call Duration(Minutes)";
                        break;
                    }
                case "AudioCodec":
                    {
                        strs[0] = "Audio Codec";
                        break;
                    }
                case "RecordingIdleTimeout":
                    {
                        strs[0] = "Recording Idle Time Out (Seconds)";
                        break;
                    }
                case "DialByNameSecondary":
                    {
                        strs[0] = "Secondary way to Search for Names";
                        break;
                    }
                case "MaxRecordingDuration":
                    {
                        strs[0] = "Maximum Recording Duration (Minutes)";
                        break;
                    }
                case "OperatorExtension":
                    {
                        strs[0] = "Operator Extension";
                        break;
                    }
                // DefaultLanguage and the later Language key get different labels, and only the
                // exact name decides which one applies.
                case "DefaultLanguage":
                    {
                        strs[0] = "Audio Language";
                        break;
                    }
                case "LogonFailureBeforeDisconnect":
                    {
                        strs[0] = "Number of Sign-in Failures Before Disconnect";
                        break;
                    }
                case "InputFailureBeforeDisconnect":
                    {
                        strs[0] = "Number of Sign-in Input Before Disconnect";
                        break;
                    }
                case "ConfiguredInternationalGroups":
                    {
                        strs[0] = "International Dialing Rules";
                        break;
                    }
                case "ConfiguredInCountryOrRegionGroups":
                    {
                        strs[0] = "In-Country/Region Dialing Rules";
                        break;
                    }
                case "AllowedInCountryOrRegionGroups":
                    {
                        strs[0] = "Authorized In-country/Region Dailing Rule Groups";
                        break;
                    }
                case "AllowExtension":
                    {
                        strs[0] = "Allow Call to my Extension";
                        break;
                    }
                case "AllowedInternationalGroups":
                    {
                        strs[0] = "Authorized international Dialing Rule Groups";
                        break;
                    }
                case "AllowDialPlanSubscribers":
                    {
                        strs[0] = "Calls in the Same UM Dial Plan";
                        break;
                    }
                case "ContentScope":
                    {
                        strs[0] = "Allow Caller to Search for Users by Names or Alias";
                        break;
                    }
                case "MatchedNameSelectionMethod":
                    {
                        strs[0] = "Information to Include for Users with the Same Name";
                        break;
                    }
                case "SendVoiceMsgEnabled":
                    {
                        strs[0] = "Leave Voice Messages Without Ringing a User`s Phone";
                        break;
                    }
                // Extension, Extensions and AllowExtensions are three separate keys. Each exact
                // name maps to its own label.
                case "Extension":
                    {
                        strs[0] = "Only for this Extension";
                        break;
                    }
                case "WelcomeGreetingEnabled":
                    {
                        strs[0] = "Welcome Greeting for Outlook Voice Access";
                        break;
                    }
                case "WelcomeGreetingFileName":
                    {
                        strs[0] = "Welcome Greeting for Outlook Voice Access File Name";
                        break;
                    }
                // Unified-messaging mailbox-policy options follow. Most are flags or counts
                // returned as raw text.
                case "AllowMissedCallNotifications":
                    {
                        strs[0] = "Allow Missed Call Notifications";
                        break;
                    }
                case "MaxGreetingDuration":
                    {
                        strs[0] = "Limit on Personal Greeting(Minutes)";
                        break;
                    }
                case "InformCallerOfVoiceMailAnalysis":
                    {
                        strs[0] = "Tele Callers that Voice Message may be Analyzed";
                        break;
                    }
                case "AllowSubscriberAccess":
                    {
                        strs[0] = "Allow Outlook Voice Access";
                        break;
                    }
                case "AllowFax":
                    {
                        strs[0] = "Allow Inbound Faxes";
                        break;
                    }
                // AllowMessageWaitingIndicator and MessageWaitingIndicatorAllowed, near the end,
                // both give "Allow Message Waiting Indicator".
                case "AllowMessageWaitingIndicator":
                    {
                        strs[0] = "Allow Message Waiting Indicator";
                        break;
                    }
                case "FaxServerURI":
                    {
                        strs[0] = "Partner Fax Server URI";
                        break;
                    }
                case "AllowVoiceMailPreview":
                    {
                        strs[0] = "Allow Voice Mail Preview";
                        break;
                    }
                case "AllowCallAnsweringRules":
                    {
                        strs[0] = "Allow Users to Configure Call Answering Rule";
                        break;
                    }
                case "AllowVoiceMailAnalysis":
                    {
                        strs[0] = "Allow Analysis of Voice Messages Left by Caller";
                        break;
                    }
                case "AllowPlayOnPhone":
                    {
                        strs[0] = "Allow Play on Phone for Voice Mail";
                        break;
                    }
                case "UmEnabledText":
                    {
                        strs[0] = "When a User is Enabled for Unified Messaging";
                        break;
                    }
                case "PINHistoryCount":
                    {
                        strs[0] = "PIN Recycle Count";
                        break;
                    }
                case "ResetPINText":
                    {
                        strs[0] = "When a User`s Outlook Voice Access PIN is Reset";
                        break;
                    }
                case "MaxLogonAttempts":
                    {
                        strs[0] = "Number of Sign-in Failures Before Lockout";
                        break;
                    }
                case "FaxMessageText":
                    {
                        strs[0] = "When a User Receives a Fax Message";
                        break;
                    }
                case "VoiceMailText":
                    {
                        strs[0] = "When a User Receives a Voice Message";
                        break;
                    }
                case "AllowCommonPatterns":
                    {
                        strs[0] = "Allow Common PIN Patterns";
                        break;
                    }
                // PINLifetime relabels only and does not cut the value at the first period, unlike
                // PasswordExpiration. Its value keeps its full form.
                case "PINLifetime":
                    {
                        strs[0] = "Enforce PIN Lifetime(Days)";
                        break;
                    }
                // This key starts with a lower-case letter. Because matching is case-sensitive,
                // the same name with an upper-case first letter misses this case and is labelled
                // by SplitCamelCase.
                case "logonFailureBeforePINReset":
                    {
                        strs[0] = "Number of Sign-in Failures Before PIN Reset";
                        break;
                    }
                case "MinPINLength":
                    {
                        strs[0] = "Minimum PIN Length(Digits)";
                        break;
                    }
                case "ProtectedVoiceMailText":
                    {
                        strs[0] = "Message to Send to Users Who Don`t have Windows Right Management Support";
                        break;
                    }
                // This key and AllowedInCountryOrRegionGroups above are separate keys with labels
                // that differ only in capitalisation. Each matches only its own exact spelling.
                case "AllowdInCountryOrRegionGroups":
                    {
                        strs[0] = "Authorized in-Country/Region Dialing Rule Groups";
                        break;
                    }
                case "RequireProtectedPlayOnPhone":
                    {
                        strs[0] = "Require Play On Phone for Protected Voice Messages";
                        break;
                    }
                case "AllowVoiceResponseToOtherMessageTypes":
                    {
                        strs[0] = "Allow Voice Responses to Email and Calender Items";
                        break;
                    }
                case "UMDialPlan":
                    {
                        strs[0] = "UM Dial Plan";
                        break;
                    }
                case "SpeechEnabled":
                    {
                        strs[0] = "Set the Auto Attendant to Respond to Voice Commands";
                        break;
                    }
                // Auto-attendant settings follow. PilotIdentifierList and the key-mapping values
                // are lists returned unchanged.
                case "PilotIdentifierList":
                    {
                        strs[0] = "Access Numbers";
                        break;
                    }
                case "Language":
                    {
                        strs[0] = "Language For Automated Voice Interface";
                        break;
                    }
                case "DTMFFallbackAutoAttendant":
                    {
                        strs[0] = "Use this Auto Attendant When Voice Command Don`t Work Correctly";
                        break;
                    }
                case "BusinessLocation":
                    {
                        strs[0] = "Business Location";
                        break;
                    }
                case "BusinessName":
                    {
                        strs[0] = "Business Name";
                        break;
                    }
                case "UMAutoAttendant":
                    {
                        strs[0] = "Um Auto Attendant";
                        break;
                    }
                case "HolidaySchedule":
                    {
                        strs[0] = "Holiday Schedule";
                        break;
                    }
                case "BusinessHoursWelcomeGreetingFilename":
                    {
                        strs[0] = "Business Hours Greeting File Name";
                        break;
                    }
                case "BusinessHoursWelcomeGreetingEnabled":
                    {
                        strs[0] = "Business Hours Greeting";
                        break;
                    }
                case "AfterHoursWelcomeGreetingFileName":
                    {
                        strs[0] = "Non-Business Hours Greeting File Name";
                        break;
                    }
                case "AfterHoursWelcomeGreetingEnabled":
                    {
                        strs[0] = "Non-Business Hours Greeting";
                        break;
                    }
                case "BusinessHoursKeyMappingEnabled":
                    {
                        strs[0] = "Enable Business Hours Menu Navigation";
                        break;
                    }
                case "AfterHoursKeyMapping":
                    {
                        strs[0] = "Non-Business Hours Menu Navigation Settings";
                        break;
                    }
                case "AfterHoursKeyMappingEnabled":
                    {
                        strs[0] = "Enable Non-Business Hours Menu Navigation";
                        break;
                    }
                case "BusinessHoursKeyMapping":
                    {
                        strs[0] = "Business Hours Menu Navigation Settings";
                        break;
                    }
                case "ContactScope":
                    {
                        strs[0] = "Option for Searching the Address Book";
                        break;
                    }
                // This case needs a non-null value, since Replace is called directly. Every hyphen
                // becomes " To ", so "X-Y" becomes "X To Y". A value with two hyphens gets two
                // replacements, so "A-B-C" becomes "A To B To C".
                case "BusinessHoursSchedule":
                    {
                        strs[0] = "Business Hours Schedule";
                        strs[1] = changeValue.Replace("-", " To ");
                        break;
                    }
                case "AfterHoursTransferToOperatorEnabled":
                    {
                        strs[0] = "Allow Transfer to Operator During Non-Business Hours";
                        break;
                    }
                case "CallSomeoneEnabled":
                    {
                        strs[0] = "Allow Callers to Dial Users";
                        break;
                    }
                case "BusinessHoursTransferToOperatorEnabled":
                    {
                        strs[0] = "Allow Transfer to Operator During Business Hours";
                        break;
                    }
                case "NameLookupEnabled":
                    {
                        strs[0] = "Allow Callers to Search for Users by Name or Alias";
                        break;
                    }
                case "AllowExtensions":
                    {
                        strs[0] = "Allow Call to Any Extension";
                        break;
                    }
                case "PilotIdentifier":
                    {
                        strs[0] = "Pilot Identifier";
                        break;
                    }
                // UM IP gateway settings close the list of named cases. Their flags are returned
                // as raw text.
                case "UMIPGateway":
                    {
                        strs[0] = "UM IP Gateway";
                        break;
                    }
                case "OutcallsAllowed":
                    {
                        strs[0] = "Allow Outgoing Calls Through this UM IP Gateway";
                        break;
                    }
                case "MessageWaitingIndicatorAllowed":
                    {
                        strs[0] = "Allow Message Waiting Indicator";
                        break;
                    }
                // This branch is reached for any name not listed above, including a null name. The
                // label always comes from SplitCamelCase on the raw name, whatever that helper
                // returns.
                default:
                    {
                        // The text "Default" has no case of its own, so it arrives here, and only
                        // for that name is the value inspected. A value of "" or a single space
                        // becomes "Enabled". Null, two spaces or any other text stays unchanged.
                        if (changeAttribute == "Default")
                        {
                            if (changeValue == "" || changeValue == " ")
                            {
                                strs[1] = "Enabled";
                            }
                        }
                        // This runs after the value check, but the two assignments are
                        // independent, so their order does not change the result. With a null
                        // name, SplitCamelCase receives null.
                        strs[0] = this.SplitCamelCase(changeAttribute);
                        break;
                    }
            }
            // Each call allocates and returns its own array. A caller may change either entry
            // without affecting later calls.
            return strs;
        }
    }
}
