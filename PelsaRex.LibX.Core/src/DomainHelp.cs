using System;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// DomainHelp
    /// </summary>
    public static class DomainHelp
    {
        /// <summary>
        /// 網域和帳戶
        /// </summary>
        public static Tuple<string?, string> ParseAccount(string fullName)
        {
            string? domainName = null;

            string userName;
            var pos = fullName.IndexOf('\\');
            // DOM\bob gives ("DOM", "bob"); bob gives (null, "bob"); a leading backslash gives an
            // empty domain.
            if (pos >= 0)
            {
                domainName = fullName[..pos];

                userName = fullName[(pos + 1)..];
            }
            else
                userName = fullName;

            return new Tuple<string?, string>(domainName, userName);
        }
    }
}
