// Stand-in for the Aspen HYSYS host program (AspenTech.AspenCxs.CxsViewModel): the parameters shared between a
// host form and the EO forms it holds. A plain stand-in.
using System.Collections.Generic;

namespace AspenTech.AspenCxs.CxsViewModel
{
    public class CxvParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class CxvSharedParameters
    {
        private readonly List<CxvParameter> _parameters = new List<CxvParameter>();

        public ICollection<CxvParameter> Parameters
        {
            get { return _parameters; }
        }
    }
}
