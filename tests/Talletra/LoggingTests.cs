/*
 * Checks that Talletra's logger sends its records to every repository added to the shared
 * Logger.Config, here a text file and the persistent in-memory repository. Each test adds its
 * repository, logs through Logger.Current or through a flow's own trigger and section logging, and
 * removes the repository in a finally block so later tests don't write into it. The file test
 * checks the exact layout of section and record lines. The flow test checks what a trigger and an
 * asynchronous flow section log, and when that section closes. The capacity test checks how the
 * in-memory text is cut once it grows too long.
 */
using System;
using System.IO;
using System.Linq;
using Talletra;
using Talletra.Flows;
using Talletra.Logging;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>The Talletra logger writing sections and records to the text-file and in-memory repositories.</summary>
    public class LoggingTests : StandInTest
    {
        [Fact]
        public void TextFileRepositoryReplacesTheOldFileAndIndentsRecordsBySection()
        {
            string dir = Path.Combine(Path.GetTempPath(), "golfmini-log-" + Guid.NewGuid().ToString("N"));
            string path = Path.Combine(dir, "log", "Test.log");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "previous run" + Environment.NewLine);
            // The seven lines asserted below hold no "previous run", so with true the repository
            // starts the file over instead of appending to it.
            var repository = new TextFileLogRepository(path, true, long.MaxValue);
            var log = Logger.Current;
            Logger.Config.AddRepository(repository);
            try
            {
                using (log.Section("LevelConfiguration"))
                {
                    log.Info("Checkpoint {0}", 4);
                    using (log.Section("solo specific init"))
                        log.Warning("no club {0} for ball {1}", 7);
                }
                log.Info("Scene {0} was loaded", "lane");
            }
            finally
            {
                // Logger.Config is shared, so the repository is removed even when logging throws.
                Logger.Config.RemoveRepository(repository);
            }

            // Drops the first nine characters of every line, a prefix the assertions don't
            // compare, so each line starts with its level or section marker.
            var lines = File.ReadAllLines(path).Select(l => l.Substring(9)).ToArray();
            Directory.Delete(dir, true);
            Assert.Equal(7, lines.Length);
            // Section lines start with > when the section opens and < when it closes, and each
            // open section adds two spaces. LevelConfiguration's lines have six and the nested
            // section's lines have eight. A record has INFO plus two spaces at top level, four
            // inside one section, and six after WARN inside two.
            Assert.Equal("      > LevelConfiguration", lines[0]);
            Assert.Equal("INFO    Checkpoint 4", lines[1]);
            Assert.Equal("        > solo specific init", lines[2]);
            // The format names two arguments but gets one, so the record keeps the raw format and
            // appends the argument in brackets instead of filling it.
            Assert.Equal("WARN      no club {0} for ball {1} [7]", lines[3]);
            // A closing line repeats the section name with its elapsed milliseconds, and the inner
            // section closes first because its using block ends first.
            Assert.Matches(@"^        < solo specific init \(\d+ ms\)$", lines[4]);
            Assert.Matches(@"^      < LevelConfiguration \(\d+ ms\)$", lines[5]);
            Assert.Equal("INFO  Scene lane was loaded", lines[6]);
        }

        [Fact]
        public void InMemoryRepositoryShowsAFlowsTriggerAndItsSectionUntilItsChainEnds()
        {
            var config = FlowBuilder.RootContext.Config;
            // Both flow logging switches live on the shared root config, so their values are kept
            // here and put back in the finally block.
            bool triggersLog = config.FlowTriggersLog.Enabled, logSections = config.FlowLogSections.Enabled;
            config.FlowTriggersLog.Enabled = config.FlowLogSections.Enabled = true;
            var leftBorderLine = new SimpleEvent("ball left border line");
            InMemoryTextLogRepo memRepo = null;
            LoadScene("lane", () =>
            {
                memRepo = TalletraContainer.GetPersistentScriptInstance<InMemoryTextLogRepo>();
                SceneFlows().Context("reset ball flows").NamedFlow("ball repo flow").When(leftBorderLine)
                    .Do().WaitFor(100).Milliseconds()
                    .Then().Do().Execute(() => Logger.Current.Warning("The ball left the border line"));
            });
            Logger.Config.AddRepository(memRepo);
            try
            {
                leftBorderLine.Trigger();
                string text = memRepo.CurrentLogText;
                // A trigger is logged as the event's name, then =(triggers)=>, then the flow's
                // name.
                Assert.Contains(" ball left border line =(triggers)=> ball repo flow", text);
                // The flow's section opens at once with its context, its name, a number and
                // (async). Its closing line is still absent because the chain is waiting out its
                // 100 ms.
                Assert.Matches(@"> reset ball flows > ball repo flow \| \d+ \(async\)", text);
                Assert.DoesNotContain("< reset ball flows", text);
                Assert.False(memRepo.HasNewWarning);

                // Ten frames outlast the wait. The warning is written inside a colour tag, and the
                // section then closes with its elapsed milliseconds.
                GameTest.RunFrames(10);
                Assert.Matches(@"<color=#dbbe30ff> *[\d.]+ The ball left the border line</color>\r?\n *[\d.]+ +< reset ball flows > ball repo flow \| \d+ \(\d+ ms\)",
                    memRepo.CurrentLogText);
                // Reading HasNewWarning clears it, so it is true once after the warning and false
                // on the next read.
                Assert.True(memRepo.HasNewWarning);
                Assert.False(memRepo.HasNewWarning);

                // A game object's variable is named after its object.
                var anchor = new UnityEngine.GameObject("base anchor point");
                SceneFlows().NamedFlow("running cam progressive movement").When(anchor.Talletra().Position()).Changes().Do().Execute(() => { });
                // Two frames before the move let the rule take its first reading, so the logged
                // trigger comes from the change to Vector3.forward.
                GameTest.RunFrames(2);
                anchor.transform.position = UnityEngine.Vector3.forward;
                GameTest.RunFrames(1);
                Assert.Contains(" base anchor point's position changes =(triggers)=> running cam progressive movement", memRepo.CurrentLogText);
            }
            finally
            {
                Logger.Config.RemoveRepository(memRepo);
                config.FlowTriggersLog.Enabled = triggersLog;
                config.FlowLogSections.Enabled = logSections;
            }
        }

        [Fact]
        public void InMemoryRepositoryDropsTheOldestTextPastItsCapacityButKeepsTheFirstLines()
        {
            InMemoryTextLogRepo memRepo = null;
            LoadScene("startup", () => memRepo = TalletraContainer.GetPersistentScriptInstance<InMemoryTextLogRepo>());
            Logger.Config.AddRepository(memRepo);
            try
            {
                // One record longer than the whole capacity, while the log is still short.
                Logger.Current.Info("socket open");
                // 33000 characters is more than the whole capacity, yet the start of the record
                // can still be read right after it is written.
                Logger.Current.Info("server answer: " + new string('x', 33000));
                Assert.Contains("server answer: xxx", memRepo.CurrentLogText);
                // Each record is over sixty characters, so the 800 records alone pass 48000
                // characters and push the oldest text out.
                for (int i = 0; i < 800; i++)
                    Logger.Current.Info("record {0} of the memory log, padded to some fifty characters", i);
            }
            finally
            {
                Logger.Config.RemoveRepository(memRepo);
            }
            Assert.True(memRepo.IsLogCut);
            // After cutting, the text stays between 31000 and 32000 characters, with record 0 gone
            // from it and the latest record kept.
            Assert.InRange(memRepo.CurrentLogText.Length, 31000, 32000);
            Assert.DoesNotContain("record 0 of", memRepo.CurrentLogText);
            Assert.Contains("record 799 of", memRepo.CurrentLogText);
            // FirstLinesOfLog keeps the start of the log apart from the cut text: it holds record
            // 0 but doesn't reach as far as record 30.
            Assert.Contains("record 0 of", memRepo.FirstLinesOfLog);
            Assert.DoesNotContain("record 30 of", memRepo.FirstLinesOfLog);
        }
    }
}
