/*
 * Runs the converter through ConverterRun with command-line arguments and checks what it prints,
 * what it logs, and which files it leaves behind.
 */
using System.IO;
using Xunit;

namespace Converter.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void HelpPrintsTheHelpLine()
        {
            // Trim drops surrounding whitespace such as the line end, so only the help text itself
            // is compared.
            Assert.Equal("帮助信息", ConverterRun.Run("-h").Trim());
        }

        [Fact]
        public void MissingInputIsLoggedAndWritesNothing()
        {
            string dir = ConverterRun.TempDir();
            string file = Path.Combine(dir, "missing.js");
            ConverterRun.Run("-i", file);
            Assert.Contains("文件：" + file + "不存在", File.ReadAllText(Path.Combine(ConverterRun.ExeDir, "Converter.log")));
            // A missing input must leave the temporary folder empty, with no output file beside
            // the absent input.
            Assert.Empty(Directory.GetFiles(dir));
        }
    }
}
