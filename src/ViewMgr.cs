using System.Xml;
using System.Collections;

namespace Odf2Xaml
{
	public class ViewMgr
	{
		/// <summary>
		/// Lookups read allmgrs and topmgrs, which stay null until Load runs. Calling Load again
		/// discards every earlier manager.
		/// </summary>
		public void Load(XmlDocument xmldoc, string filename, bool bStandAlone, HysysInterface hysys)
		{
		    _hysys = hysys;
		    _filename = filename;
		    _curView = "";

            allmgrs = new ArrayList();
            topmgrs = new ArrayList();

		    XmlNodeList viewmgrs = xmldoc.SelectNodes("/Root/View/SubViewMgr");
		    foreach(XmlNode n in viewmgrs)
		    {
			    string viewname = n.ParentNode.Attributes["name"].Value;
				string vmname = n.Attributes["ID"].Value;
				SubViewMgr mgr = new SubViewMgr(vmname, 
										viewname, n, _hysys, filename);

			    mgr.Load(n);
				
      			// PageTabsSVM keeps whatever state its own Load gave it, while every other manager
      			// starts at state 0.
      			if (vmname != "PageTabsSVM")
      				mgr.SetState(0);

				allmgrs.Add(mgr);
				
				// We added the second part of the if statement for the
				// WorkSheet.odf.  Otherwise, setting the view [0, 0] does not
				// filter the rows for this ODF file.  There doesn't seem to be 
				// any heavy dependencies on the SourceViewMgr tag and what
				// top-level vs. sub-level view managers are.
				if (n.SelectSingleNode("TargetMoniker") != null || n.SelectSingleNode("SourceViewMgr") == null)
				    topmgrs.Add(mgr);
		    }
		}

		public string View
		{
			get
			{
				return _curView;
			}
			set
			{
				_curView = value;
			}
		}

		public string ODFFile
		{
			get
			{
				return _filename;
			}
		}
		/// <summary>
		/// value0 is a bit set of accepted states, and the manager's Value picks the bit. For
		/// example, Value 3 gives mask 8, so value0 12 (binary 1100) matches. The cast keeps the
		/// bit pattern, so -1 matches any state.
		/// </summary>
		public bool MatchState(string mgrname, long value0, bool toponly)
		{
            ulong value = (ulong)value0;

			SubViewMgr mgr;
			if(toponly)
				mgr = FindTopMgr(mgrname, true);
			else
				mgr = FindMgr(mgrname, true, true);

			if(mgr != null)
			{
				long orders = mgr.Value;
				// A negative Value counts as state 0 only for these three monikers. Any other
				// manager with a negative Value never matches.
				if (orders < 0)
				{
				 	if (mgr.TargetMoniker == ":PageNumber.0" || 
				 		mgr.TargetMoniker == ":MyPageNo.0" ||
				 		mgr.TargetMoniker == ":Boolean.999(CC_Nodes.LCALGINIT)")
						orders = 0;
					else
						return false;
				}

				ulong mask = 1;
				// The mask doubles in unchecked arithmetic, so at 64 or more it wraps to 0 and
				// nothing matches.
				for(int i=0; i< (int)orders; i++)
					mask = mask * 2;

				if((value & mask)!= 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Only the first manager with this name (in the current view when scoped) is considered.
		/// </summary>
		public SubViewMgr FindMgr(string name, bool scoped, bool fullqualify)
		{
			for (int i=0; i<allmgrs.Count; i++)
			{
				SubViewMgr mgr = (SubViewMgr) allmgrs[i];
				if(mgr.Name == name)
				{
					if (!scoped || mgr.View == _curView)
					{
						// mgr is in scope -- if necessary, make sure it's fully qualified
						if ( fullqualify && mgr.SourceViewMgrCount > 0)
						{
							bool notmatch = false;
							for(int j=0; j<mgr.SourceViewMgrCount; j++)
							{
								// call MatchState to check that each sourceViewMgr's value is IN STATE
								// note that mgr.SourceViewState(j) may return -1 if it's uninitialized-at-load.  
								// We don't care--MatchState will automatically return true if the value is uninitialized...
								// ...and calling MatchState at that time may alter the outcome of checky, since mgr.Update() will be able to run and
								// 		call updateodfcontrol() while you're going thru the mgr init process... 			
								if (!MatchState(mgr.SourceViewMgr(j), mgr.SourceViewState(j), false))
								{
									notmatch = true;
									break;
								}
							}
							// @param notmatch -   if notmatch==true,  there's a source viewmgr still uninitialized...
							// 					   Skip check, we'll still find a match, and come back to check properly later, 
							// 					   once source viewmgrs are set-up...
							if (notmatch)
							{
								// break ends the whole search, so the method returns null instead
								// of trying later managers with the same name.
								break;
							}

						}
						return mgr;
					}
				}
			}
			return null;
		}

		private SubViewMgr FindTopMgr(string name, bool scoped)
		{
			for (int i=0; i<topmgrs.Count; i++)
			{
				SubViewMgr mgr = (SubViewMgr) topmgrs[i];
				if(mgr.Name == name)
				{
					if (!scoped || mgr.View == _curView)
					{
						// Source managers are checked only among top-level managers, with toponly
						// set to true.
						if ( mgr.SourceViewMgrCount > 0)
						{
							bool notmatch = false;
							for(int j=0; j<mgr.SourceViewMgrCount; j++)
							{
								if (!MatchState(mgr.SourceViewMgr(j), mgr.SourceViewState(j), true))
								{
									notmatch = true;
									break;
								}
							}
							if (notmatch)
								break;
						}
						return mgr;
					}
				}
			}
			return null;
		}

		public bool ToBeExcluded(string mgrname, string excluded, int value)
		{
			SubViewMgr mgr = FindMgr(mgrname,true, true);
			// A manager that cannot be found counts as included.
			if(mgr == null)
				return true;

			return mgr.IncludeSourceView(this, excluded, value);
		}

		public bool SubViewIncluded(string mgrname, string excluded)
		{
			SubViewMgr mgr = FindMgr(mgrname,true, false);
			if(mgr == null)
				return true;

			return mgr.IncludeSourceView(this, excluded, -1);
		}

		public void UpdateView(ArrayList changed, string rootmoniker)
		{
			// Every manager's Update runs. A name is added once per manager that reports a change,
			// so duplicate names can appear.
			for (int i=0; i<allmgrs.Count; i++)
			{
				SubViewMgr mgr = (SubViewMgr) allmgrs[i];
				if(mgr.Update(rootmoniker))
					changed.Add(mgr.Name);
			}
		}

		public void PushValue(string mgrname, long value )
		{
			SubViewMgr mgr = FindMgr(mgrname, true, true);
			if(mgr != null)
				mgr.PushValue(value);
		}
		public void PopValue(string mgrname)
		{
			SubViewMgr mgr = FindMgr(mgrname, true, true);
			if(mgr != null)
				mgr.PopValue();
		}

		private string _curView = "";

		private string _filename = "";
		private ArrayList allmgrs;
		private ArrayList topmgrs;
		private HysysInterface _hysys;
	}
}
