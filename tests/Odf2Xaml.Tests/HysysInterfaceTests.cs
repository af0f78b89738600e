/*
 * Builds a HysysInterface over an in-memory object tree and checks reads and writes through a root
 * moniker, splitting of a compound message, undo records left by writes, and logging of requests
 * to an XML file. HysysInterface.UndoList is static and keyed by each viewable's handle, so undo
 * records live outside any one interface instance. Logging only records requests made between
 * StartLog and StopLog, and StopLog writes the file it is given.
 */
using System.IO;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;
using Odf2Xaml;
using Xunit;

namespace Odf2Xaml.Tests
{
    public class HysysInterfaceTests
    {
        /// <summary>
        /// Every test goes through this helper, so each request the interface makes lands on the
        /// given in-memory object.
        /// </summary>
        private static HysysInterface Over(InMemoryViewable viewable)
        {
            HysysInterface hysys = new HysysInterface();
            hysys.SetInterface(viewable);
            return hysys;
        }

        [Fact]
        public void RootMonikerReadsFromTheAttachedObjectAndWritesUnderTheJoinedMoniker()
        {
            InMemoryViewable root = new InMemoryViewable();
            InMemoryViewable a = new InMemoryViewable();
            InMemoryViewable b = new InMemoryViewable();
            // The tree is root, then a attached to it under "a", then b attached to a under "b",
            // so the root moniker "a:b" leads to b.
            root.Attach("a", a);
            a.Attach("b", b);
            b.SetValue("Value.0", "<value><float>5</float></value>", ViewableReqType.GET_VALUE, ViewableDisableBoundsCheck.None, null, null, null, null);
            HysysInterface hysys = Over(root);

            // The read walks root to a to b and returns Value.0 as stored on b, in its full value
            // XML.
            Assert.Equal("<value><float>5</float></value>", hysys.GetDataWithRoot("a:b", ViewableReqType.GET_VALUE, "Value.0"));

            // The plain text "7" written with SET_VALUE reads back wrapped in the same float
            // element as the stored 5.
            hysys.SetDataWithRoot("a:b", ViewableReqType.SET_VALUE, "Value.0", "7");
            Assert.Equal("<value><float>7</float></value>", hysys.GetDataWithRoot("a:b", ViewableReqType.GET_VALUE, "Value.0"));

            // A root through an object that is not attached is no root, not a crash.
            Assert.Null(hysys.GetRoot("missing:b"));
            Assert.Null(hysys.GetLabelDataWithRoot("missing:b", "Label.0", null, 2));
        }

        [Fact]
        public void MessageIsSentPartByPart()
        {
            InMemoryViewable valve = new InMemoryViewable();

            // The message splits on ';' into target:message parts; the expected output shows that
            // "^" is dropped before "Open", that an empty target sends to the object itself, and
            // that "Empty:", having no message text, sends nothing.
            Over(valve).SendMessage("Feed:Add;:Reset;Product:^Open;Empty:");

            Assert.Equal(new[] { "SendMessage(Feed): Add", "SendMessage(): Reset", "SendMessage(Product): Open" },
                new[] { valve.Messages[0].ToString(), valve.Messages[1].ToString(), valve.Messages[2].ToString() });
            // Three messages from four parts, because the empty-message part is skipped.
            Assert.Equal(3, valve.Messages.Count);
        }

        [Fact]
        public void WriteLeavesAnUndoRecordOfTheOldValueAndANumberComesBackWithItsUnit()
        {
            InMemoryViewable valve = new InMemoryViewable();
            valve.SetValue("Name.0", "<value><text>VLV-100</text></value>", ViewableReqType.GivenString, ViewableDisableBoundsCheck.None, null, null, null, null);
            valve.SetValue("Pressure.0", "<value><float>101.3</float><Unit>kPa</Unit></value>", ViewableReqType.ValueBasic, ViewableDisableBoundsCheck.None, null, null, null, null);
            HysysInterface hysys = Over(valve);

            hysys.SetData(ViewableReqType.GivenString, "Name.0", "VLV-200");
            // The top undo record holds the name before the write, as plain text without its value
            // XML.
            Assert.Equal("VLV-100", HysysInterface.UndoList[valve.ViewableHandle()].UndoStack.Peek().Value);
            // The sixth argument gives the unit of the new value, here 3 bar.
            hysys.SetData(ViewableReqType.ValueBasic, "Pressure.0", "3", null, null, "bar");
            // The old number comes back as its value and unit joined by one space: 101.3 and kPa
            // give "101.3 kPa".
            Assert.Equal("101.3 kPa", HysysInterface.UndoList[valve.ViewableHandle()].UndoStack.Peek().Value);

            // Undo takes the newest record first, so the pressure is restored before the name,
            // each to its original value XML.
            HysysInterface.UndoList.Undo(valve.ViewableHandle());
            Assert.Equal("<value><float>101.3</float><Unit>kPa</Unit></value>", valve.GetValue("Pressure.0", ViewableReqType.ValueBasic, null, null, null, null, null, false));
            HysysInterface.UndoList.Undo(valve.ViewableHandle());
            Assert.Equal("<value><text>VLV-100</text></value>", valve.GetValue("Name.0", ViewableReqType.GivenString, null, null, null, null, null, false));
            // After both undos nothing is left for this handle.
            Assert.False(HysysInterface.UndoList.CanUndo(valve.ViewableHandle()));
        }

        [Fact]
        public void LogStartedAndStoppedSavesTheRequests()
        {
            HysysInterface hysys = Over(new InMemoryViewable());
            string file = Path.GetTempFileName();

            hysys.StartLog("valve");
            // Only a request made while the log runs is recorded; its moniker becomes the name
            // attribute of a Moniker element under Root.
            hysys.GetLabelData("Label.0", null, 2);
            Assert.True(hysys.LogInProgress());
            hysys.StopLog(file);

            XmlDocument log = new XmlDocument();
            log.Load(file);
            File.Delete(file);
            // The model name given to StartLog becomes the model attribute of the log's root
            // element.
            Assert.Equal("valve", log.DocumentElement.GetAttribute("model"));
            Assert.Equal("Label.0", ((XmlElement)log.SelectSingleNode("/Root/Moniker")).GetAttribute("name"));
            Assert.False(hysys.LogInProgress());
        }
    }
}
