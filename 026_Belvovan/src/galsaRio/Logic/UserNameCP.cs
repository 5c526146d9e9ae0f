/*
 * Defines the three user name shapes the factory produces, each holding the raw Name plus the
 * detected Bracket and Separator and implementing Clean differently. Plain names are normalized
 * whole, and bracketed names keep their bracket around the normalized text that follows the
 * closing bracket. Separated lists are split, de-claimed item by item and rejoined. Each Clean
 * returns null when there is nothing usable, and the caller then leaves the original value in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace galsaRio.Logic
{
    public abstract class UserNameCP : IUserNameCommand, IUserNameTokens
    {
        public abstract string Name { get; set; }

        public abstract string Clean();

        public abstract BracketType Bracket { get; set; }
        public abstract SeparatorType Separator { get; set; }
    }

    public class NormalUserName : UserNameCP
    {
        public override string Name { get; set; }
        public override BracketType Bracket { get; set; }
        public override SeparatorType Separator { get; set; }
        public override string Clean()
        {
            // Returns null for empty input and also when normalization yields nothing, so the
            // caller keeps the original value.
            if (string.IsNullOrEmpty(this.Name) == false)
            {
                var cleanName = Belvovan.SPAccessCore.CoreSPCompatible.GetNormalizedNameFromClaim(this.Name);

                if (string.IsNullOrEmpty(cleanName) == false)
                {
                    return cleanName;
                }
            }

            return null;
        }
    }

    public class EnclosedUserName : UserNameCP
    {
        public override BracketType Bracket { get; set; }
        public override SeparatorType Separator { get; set; }
        public override string Name { get; set; }

        public override string Clean()
        {
            if (string.IsNullOrEmpty(this.Name) == false)
            {
                var bracket_beg = UserNameUtils.BracketTypes[this.Bracket];
                var bracket_end = UserNameUtils.GetComplementaryBracket(this.Bracket);

                if (this.Name.IndexOf(bracket_beg) != -1)
                {
                    // Example: "[dom]user" with Square finds "]" at index 4 and keeps Substring(5,
                    // 4) = "user", then returns "[" + normalized "user" + "]". Name is overwritten
                    // with the trimmed text, so a second Clean call finds no opening bracket and
                    // returns null.
                    var index = this.Name.IndexOf(bracket_end);
                    if (string.IsNullOrEmpty(bracket_end) == false && index != -1)
                    {
                        this.Name = this.Name.Substring(index + 1, this.Name.Length - index - 1);

                        var cleanName = Belvovan.SPAccessCore.CoreSPCompatible.GetNormalizedNameFromClaim(this.Name);

                        if (string.IsNullOrEmpty(cleanName) == false)
                            return string.Format("{0}{1}{2}", bracket_beg, cleanName, bracket_end);
                    }
                }
            }

            return null;
        }
    }

    public class MultiValueUserName : UserNameCP
    {
        public override BracketType Bracket
        {
            get;
            set;
        }

        public override SeparatorType Separator
        {
            get;
            set;
        }

        public override string Name
        {
            get;
            set;
        }

        public override string Clean()
        {
            if (string.IsNullOrEmpty(this.Name) == false)
            {
                var sep = UserNameUtils.SeparatorTypes[this.Separator];

                if (this.Name.IndexOf(sep) != -1)
                {
                    var cleanList = new List<string>();
                    // Example: "a; b;" with SemiColon splits into "a" and " b", dropping the
                    // trailing empty entry. Each item is trimmed and de-claimed, and the results
                    // are joined as "a;b" without the original spaces.
                    var split = this.Name.Split(new string[] { sep }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (split != null && split.Count() > 0)
                    {
                        foreach (var value in split)
                        {
                            var cname = Belvovan.SPAccessCore.CoreSPCompatible.DeClaimName(value.Trim());
                            cleanList.Add(cname);
                        }


                        return string.Join(sep, cleanList.ToArray());
                    }                    
                }
            }

            return null;
        }
    }
}
