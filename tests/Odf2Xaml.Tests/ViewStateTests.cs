using System.Collections;
using System.IO;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;
using Odf2Xaml;
using Xunit;

namespace Odf2Xaml.Tests
{
    /// <summary>
    /// The view managers of the example's sample form: PageTabsSVM (the pages, codes 0 and 1) and RatingSVM,
    /// which applies only while PageTabsSVM is on its second page (SourceViewMgr mask 2).
    /// </summary>
    public class ViewStateTests
    {
        private static ViewMgr LoadSample()
        {
            string file = Path.Combine(System.AppContext.BaseDirectory, "Sample.odf");
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            HysysInterface hysys = new HysysInterface();
            hysys.SetInterface(new InMemoryViewable());
            ViewMgr viewmgr = new ViewMgr();
            viewmgr.Load(doc, file, false, hysys);
            viewmgr.View = "Main";
            return viewmgr;
        }

        [Fact]
        public void StateMatchesTheMaskBitOfItsIndex()
        {
            ViewMgr viewmgr = LoadSample();

            Assert.True(viewmgr.MatchState("PageTabsSVM", 1, false));
            Assert.False(viewmgr.MatchState("PageTabsSVM", 2, false));

            viewmgr.FindMgr("PageTabsSVM", true, false).SetStateFromCode(1);
            Assert.True(viewmgr.MatchState("PageTabsSVM", 2, false));
            Assert.False(viewmgr.MatchState("NoSuchSVM", 1, false));
        }

        [Fact]
        public void ManagerQualifiesOnlyWhileItsSourceIsInState()
        {
            ViewMgr viewmgr = LoadSample();

            Assert.Null(viewmgr.FindMgr("RatingSVM", true, true));
            Assert.NotNull(viewmgr.FindMgr("RatingSVM", true, false));

            viewmgr.FindMgr("PageTabsSVM", true, false).SetStateFromCode(1);
            Assert.NotNull(viewmgr.FindMgr("RatingSVM", true, true));
        }

        [Fact]
        public void ModifiedManagerIsReportedOnceByUpdateView()
        {
            ViewMgr viewmgr = LoadSample();
            SubViewMgr pages = viewmgr.FindMgr("PageTabsSVM", true, false);
            pages.SetStateFromCode(1);
            pages.Modified = true;

            ArrayList changed = new ArrayList();
            viewmgr.UpdateView(changed, null);
            Assert.Equal(new object[] { "PageTabsSVM" }, changed.ToArray());
            Assert.Equal(1, pages.Value);

            changed.Clear();
            viewmgr.UpdateView(changed, null);
            Assert.Empty(changed);
        }
    }
}
