/*
 * Community records pair a user profile or device with a list of CommunityRules. hasPrivacy turns
 * those rules into one flag: it takes the authValue of the first rule named PRIVACY, and returns
 * true when there is no such rule. CommunityGalvelioCircle's Format methods write that flag onto
 * each entry's profile or device and collect the results into a list.
 */
using System;
using System.Collections.Generic;

namespace VellaLix.Module.RestAPI
{
    public class CommunityGalvelio
    {
        public UserDevice galvelio;
        public IList<CommunityRules> rules;
        public string galvelioNumber;
        public string displayName;
        public string adminDisplayName;
    }

    public class CommunityUserProfile
    {
        public string id;
        public UserProfile user;
        public List<CommunityRules> rules;

        /// <summary>
        /// Returns true when rules is null or holds no privacy rule. Only the first match counts:
        /// for example, rules [PRIVACY=false, privacy=true] give false, because the name comparison
        /// ignores case.
        /// </summary>
        public bool hasPrivacy()
        {
            bool privacyFlag = true;
            if (rules != null)
            {
                foreach (CommunityRules rule in rules)
                {
                    if (rule.isPrivacyRule())
                    {
                        privacyFlag = rule.authValue;
                        break;
                    }
                }
            }
            return privacyFlag;
        }

    }

    public class CommunityUserDevice
    {
        public string id;
        public UserDevice galvelio;
        public List<CommunityRules> rules;

        /// <summary>
        /// Uses the same first-match-or-true logic as the profile version. It is virtual, so
        /// FormatNemos gets whatever a subclass returns.
        /// </summary>
        public virtual bool hasPrivacy()
        {
            bool privacyFlag = true;
            if (rules != null)
            {
                foreach (CommunityRules rule in rules)
                {
                    if (rule.isPrivacyRule())
                    {
                        privacyFlag = rule.authValue;
                        break;
                    }
                }
            }
            return privacyFlag;
        }
    }

    public class CommunityUser
    {
        public UserProfile user;

        public IList<CommunityRules> rules;
    }

    public class CommunityRules
    {
        public const string COMMUNITY_RULES = "CommunityRules";
        public const string PRIVACY_RULE = "PRIVACY";
        public string id;
        public string authName;
        public bool authValue;
        public bool isPrivacyRule()
        {
            // A null authName never counts as a privacy rule. The comparison uses the current
            // culture and ignores case.
            return authName != null && authName.Equals(PRIVACY_RULE, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    public class CommunityGalvelioCircle
    {
        public long id { get; set; }

        public UserDevice galvelio { get; set; }

        public UserProfile manager { get; set; }

        public List<CommunityUserProfile> users { get; set; }

        public List<CommunityUserDevice> nemos { get; set; }

        /// <summary>
        /// Returns null rather than an empty list when users is null, so callers must check for
        /// null. Entries keep the order of users, and each entry's privacy is set just before it is
        /// added.
        /// </summary>
        public List<UserProfile> FormatUsers()
        {
            List<UserProfile> list = null;
            if (users != null)
            {
                list = new List<UserProfile>(users.Count);
                foreach (CommunityUserProfile cup in users)
                {
                    UserProfile user = cup.user;
                    user.privacy = cup.hasPrivacy();
                    list.Add(user);
                }
            }
            return list;
        }

        /// <summary>
        /// Mirrors FormatUsers for nemos. It returns null when nemos is null, and otherwise sets
        /// privacy on each device from its own rules.
        /// </summary>
        public List<UserDevice> FormatNemos()
        {
            List<UserDevice> list = null;
            if (nemos != null)
            {
                list = new List<UserDevice>(nemos.Count);
                foreach (CommunityUserDevice communityDevice in nemos)
                {
                    UserDevice device = communityDevice.galvelio;
                    device.privacy = communityDevice.hasPrivacy();
                    list.Add(device);
                }
            }
            return list;
        }
    }
}
