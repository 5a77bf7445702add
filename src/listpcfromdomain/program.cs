/*
 * Lists computer objects from an LDAP directory and writes each one as a semicolon-separated line
 * to a UTF-8 file. Main checks the four arguments, opens the file and drains the lazy GetComputers
 * sequence through the ForEach extension into writer.WriteLine, which writes each description's
 * ToString text. GetComputers skips entries that fail to read, and any other exception prints its
 * message to standard error and exits with -1.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.DirectoryServices;
using testlistpc;

namespace listpcfromdomain
{
    class Program
    {
        /// <summary>
        /// Setters are public but getters are private, so the values are only read back through
        /// ToString.
        /// </summary>
        class PcDescription
        {
            public string Name { private get; set; }
            public string DistinguishedName { private get; set; }
            public string LastLogon { private get; set; }


            public override string ToString()
            {
                // Columns keep the order name, distinguished name, last logon, so a computer
                // without a logon ends in a trailing semicolon.
                return string.Format("{0};{1};{2}", Name, DistinguishedName, LastLogon);
            }
        }
        static void Main(string[] args)
        {
            if( args.Length < 4)
            {
                Console.WriteLine("usage: appname.exe domain user password outfile");
                Environment.Exit(-1);
            }
            string domain = args[0];
            string user = args[1];
            string password = args[2];
            string outFile = args[3];
            try
            {
                // File.Create overwrites any existing file, and disposing the writer flushes the
                // written lines.
                using (StreamWriter writer =   new StreamWriter(File.Create(outFile), Encoding.UTF8) )
                {
                    // GetComputers is an iterator, so the LDAP query runs during this call, inside
                    // the try.
                    GetComputers(domain, user, password).ForEach(writer.WriteLine);
                }
            
             }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Environment.Exit(-1);
            }
        }

        static IEnumerable<PcDescription> GetComputers(string domain, string user, string password)
        {
            var url = "LDAP://" + domain;
            using (var entry = user != null ?
                        new DirectoryEntry(url, user, password)
                        : new DirectoryEntry(url))
            using (var searcher = new DirectorySearcher(entry))
            {

                searcher.Filter = "(objectClass=computer)";
                // A non-zero page size makes the search paged, so results past the server's
                // per-request limit are still returned.
                searcher.SizeLimit = int.MaxValue;
                searcher.PageSize = int.MaxValue;

                foreach (SearchResult item in searcher.FindAll())
                {
                    PcDescription pcDesc = null;
                    // A failure on one entry leaves pcDesc null, which skips that computer without
                    // ending the enumeration.
                    try
                    {
                        var de = item.GetDirectoryEntry();


                        var distinguishedName = de.Properties["distinguishedName"].Value;
                        var name = de.Name;
                        // For example, "CN=PC01" becomes "PC01".
                        if (name.StartsWith("CN="))
                        {
                            name = name.Remove(0, "CN=".Length);
                        }
                        // lastLogon is a UTC file time; a computer without one gets an empty column.
                        var lastLogon = item.Properties["lastLogon"];
                        pcDesc = new PcDescription()
                        {
                            DistinguishedName = distinguishedName.ToString(),
                            Name = name,
                            LastLogon = lastLogon.Count > 0 ? DateTime.FromFileTimeUtc(Convert.ToInt64(lastLogon[0])).ToString(System.Globalization.CultureInfo.InvariantCulture) : ""
                        };
                    }
                    catch
                    {
                    }

                    if (pcDesc != null)
                    {
                        yield return pcDesc;
                    }
                }

            }

            yield break;
        }
    }
}
