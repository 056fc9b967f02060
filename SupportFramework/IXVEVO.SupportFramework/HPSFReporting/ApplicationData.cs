using System.Collections.Generic;

namespace IXVEVO.SupportFramework.HPSFReporting
{
    /// <summary>The values of one usage report, in the order they were added.</summary>
    public class ApplicationData
    {
        internal readonly List<_Property> Properties = new List<_Property>();

        public void addProperty(_Property property)
        {
            Properties.Add(property);
        }
    }

    /// <summary>One report value: its kind (a letter, e.g. "a" for the session, "b" for tracking), its index within the kind, and the value.</summary>
    public class _Property
    {
        public int Index { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }
    }

    /// <summary>A support session's report: the contact option, the problem, new requests, analyses and the duration (dd.hh.mm.ss).</summary>
    public class GetAssistData
    {
        public string Contact { get; set; }

        public string Problem { get; set; }

        public int NewRequest { get; set; }

        public int Analysis { get; set; }

        public string Duration { get; set; }
    }
}
