// Stand-in for the vCard library the module reads contact cards with (namespace VCardReader):
// reads the FN and TEL lines of a card (also with a group prefix, "item1.TEL"), unfolding continuation lines.
using System.Collections.Generic;
using System.IO;

namespace VCardReader
{
    public class VCardPhone
    {
        public string FullNumber { get; set; }
    }

    public class VCard
    {
        public string FormattedName { get; set; }

        public List<VCardPhone> Phones { get; } = new List<VCardPhone>();
    }

    public class VCardReader
    {
        public void ReadInto(VCard card, TextReader reader)
        {
            var lines = new List<string>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if ((line.StartsWith(" ") || line.StartsWith("\t")) && lines.Count > 0)
                {
                    lines[lines.Count - 1] += line.Substring(1);
                }
                else
                {
                    lines.Add(line);
                }
            }
            foreach (var item in lines)
            {
                int colon = item.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string name = item.Substring(0, colon).Split(';')[0].ToUpperInvariant();
                name = name.Substring(name.IndexOf('.') + 1);
                string value = item.Substring(colon + 1);
                if (name == "FN")
                {
                    card.FormattedName = value;
                }
                else if (name == "TEL")
                {
                    card.Phones.Add(new VCardPhone { FullNumber = value });
                }
            }
        }
    }
}
