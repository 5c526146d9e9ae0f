/*
 * Classifies a raw user name by the bracket or separator characters it contains and builds the
 * matching UserNameCP subclass, whose Clean method then produces the cleaned text. Create asks
 * GetUserNameTypeFromUserName for the kind plus the detected bracket and separator. It then looks
 * up a constructor in the static mapper and copies both detected values onto the new object so
 * Clean can use them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace galsaRio.Logic
{
    public class CleanUserNameFactory
    {
        /// <summary>
        /// Holds one constructor per UserNameType, and every kind GetUserNameTypeFromUserName can
        /// return has an entry here, so the lookup in Create finds one for it.
        /// </summary>
        static Dictionary<UserNameType, Func<string, UserNameCP>> mapper = new Dictionary<UserNameType, Func<string, UserNameCP>>() {
                {  UserNameType.Normal, (name ) =>  new NormalUserName{ Name = name } },
                {  UserNameType.MultiValue, (name ) =>  new MultiValueUserName(){ Name = name} },
                {  UserNameType.Enclosed, (name) =>  new EnclosedUserName(){ Name = name} } };

        public static UserNameCP Create(string name)
        {
            Func<string, UserNameCP> method = null;
            BracketType btype = BracketType.None;
            SeparatorType sep = SeparatorType.None;
            var type = GetUserNameTypeFromUserName(name, out btype, out sep);

            if (mapper.TryGetValue(type, out method))
            {
                var UserNameType= method(name);
                UserNameType.Separator = sep;
                UserNameType.Bracket = btype;

                return UserNameType;
            }

            string Logmessage = string.Format("Could not fetch UserName factory for value: {0}", name);
            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, Logmessage, Traverse.TraverseTimingSwitch);
            return null;
        }

        static UserNameType GetUserNameTypeFromUserName(string name, out BracketType type, out SeparatorType sep)
        {
            // Takes the first matching entry in dictionary enumeration order; with no match,
            // FirstOrDefault yields the enum's default value, which is then compared to None
            // below.
            var btype = UserNameUtils.BracketTypes.Where(kvp => name.Contains(kvp.Value))
                .Select(kvp => kvp.Key).FirstOrDefault();

            var stype = UserNameUtils.SeparatorTypes.Where(kvp => name.Contains(kvp.Value))
                .Select(kvp => kvp.Key).FirstOrDefault();

            type = btype;
            sep = stype;

            var nameType = UserNameType.Normal;
            // A bracket takes precedence over a separator: "[dom]a;b" becomes Enclosed with both
            // Bracket and Separator set, while "a;b" alone becomes MultiValue and "user" stays
            // Normal.
            if (btype != BracketType.None)
            {
                nameType = UserNameType.Enclosed;
            }
            else if (stype != SeparatorType.None)
            {
                nameType = UserNameType.MultiValue;
            }

            return nameType;
        }
    }
}
