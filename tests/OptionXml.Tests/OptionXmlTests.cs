/*
 * Tests OptionXml against real files in a temporary folder. xUnit builds a new instance for each
 * test, so each test gets a folder that starts empty and is deleted in Dispose. Tests write a
 * small document, call one OptionXml method, then check the return value, strErrorMsg, the saved
 * file reread through a separate XmlDocument, or the folder listing. One test also reads
 * XmlIf.log, which FileLogger appends to in the base directory.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace OptionXML.Tests
{
	/// <summary>
	/// 一時フォルダに書いたXMLファイルでOptionXmlの各Methodを試験する。
	/// </summary>
	public class OptionXmlTests : IDisposable
	{
		#region 定数

		/// <summary>
		/// Covers three cases for writing: Name holds text, Group has only an element child, and
		/// Item has no children at all.
		/// </summary>
		private const string			cstrXml								= "<Option><Name>old</Name><Group><Item /></Group></Option>";

		#endregion 定数

		#region フィールド

		/// <summary>
		/// A GUID folder keeps test instances from sharing or deleting each other's files.
		/// </summary>
		private string					_strDirectory						= Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		#endregion フィールド

		#region 準備と後始末

		public OptionXmlTests()
		{
			Directory.CreateDirectory(_strDirectory);
		}

		public void Dispose()
		{
			// Recursive delete also removes any temporary or leftover files a test created.
			Directory.Delete(_strDirectory, true);
		}

		/// <summary>
		/// 一時フォルダにXMLファイルを書き、そのパスを返す
		/// </summary>
		private string WriteFile(string strXml)
		{
			// Always the same file name, so a later call overwrites the earlier file.
			// FileLoad_FailuresReturnFalse relies on this to make a missing path valid partway
			// through.
			string strFilePath = Path.Combine(_strDirectory, "option.xml");
			File.WriteAllText(strFilePath, strXml);
			return strFilePath;
		}

		/// <summary>
		/// 保存されたファイルから指定パスのノードを読む
		/// </summary>
		private static XmlNode ReadNode(string strFilePath, string strXPath)
		{
			// A separate document makes the assertions see what was actually saved, not
			// OptionXml's in-memory state.
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(strFilePath);
			return xmlDoc.SelectSingleNode(strXPath);
		}

		#endregion 準備と後始末

		#region FileLoad

		[Fact]
		public void FileLoad_LoadsFile()
		{
			XmlDocument xmlDoc;
			Assert.True(new OptionXml(WriteFile(cstrXml)).FileLoad(out xmlDoc));
			Assert.Equal("old", xmlDoc.SelectSingleNode("/Option/Name").InnerText);
		}

		[Fact]
		public void FileLoad_FailuresReturnFalse()
		{
			XmlDocument xmlDoc;
			// The path points at a file that has not been written yet, so loading must fail and
			// set a message.
			OptionXml optionXml = new OptionXml(Path.Combine(_strDirectory, "option.xml"));
			Assert.False(optionXml.FileLoad(out xmlDoc));
			Assert.NotEqual(string.Empty, optionXml.strErrorMsg);

			// メッセージは最新の呼び出しの結果だけを表す
			WriteFile(cstrXml);
			// The same instance is reused, so this checks that a success clears the earlier
			// message.
			Assert.True(optionXml.FileLoad(out xmlDoc));
			Assert.Equal(string.Empty, optionXml.strErrorMsg);

			// An unclosed root element, so the file exists but is malformed.
			optionXml = new OptionXml(WriteFile("<Option>"));
			Assert.False(optionXml.FileLoad(out xmlDoc));
			Assert.NotEqual(string.Empty, optionXml.strErrorMsg);

			optionXml = new OptionXml(string.Empty);
			Assert.False(optionXml.FileLoad(out xmlDoc));
			// An empty path fails without a message, unlike the other two failures.
			Assert.Equal(string.Empty, optionXml.strErrorMsg);
		}

		#endregion FileLoad

		#region FileSave

		[Fact]
		public void FileSave_WritesDocumentAndLeavesNoTempFile()
		{
			string strFilePath = WriteFile(cstrXml);
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml("<Option><Name>new</Name></Option>");

			Assert.True(new OptionXml(strFilePath).FileSave(xmlDoc));
			Assert.Equal("new", ReadNode(strFilePath, "/Option/Name").InnerText);
			// Exactly one file remains, proving that no temporary file was left beside the target.
			Assert.Equal(new[] { strFilePath }, Directory.GetFiles(_strDirectory));
		}

		[Fact]
		public void FileSave_LeftoverTempFileIsPassedByNumberedName()
		{
			string strFilePath = WriteFile(cstrXml);
			// Occupies the temporary name beforehand. The test expects the save to succeed, this
			// file to keep its content, and no ".OptionXM0" file to remain.
			File.WriteAllText(strFilePath + ".OptionXML", "leftover");
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml("<Option><Name>new</Name></Option>");

			Assert.True(new OptionXml(strFilePath).FileSave(xmlDoc));
			Assert.Equal("new", ReadNode(strFilePath, "/Option/Name").InnerText);
			Assert.Equal("leftover", File.ReadAllText(strFilePath + ".OptionXML"));
			Assert.False(File.Exists(strFilePath + ".OptionXM0"));
		}

		[Fact]
		public void FileSave_PathTooLongWithTempExtensionReturnsFalse()
		{
			// 一時ファイルのパス(ファイルパス + ".OptionXML")が260文字になる
			string strFilePath = Path.Combine(_strDirectory, new string('a', 260 - ".OptionXML".Length - _strDirectory.Length - 1));

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(cstrXml);

			// With a folder path of 40 characters, the file name is 260−10−40−1 = 209 characters,
			// the full path is 250, and the temporary path is 260. Save must fail and leave the
			// folder empty.
			Assert.False(new OptionXml(strFilePath).FileSave(xmlDoc));
			Assert.Empty(Directory.GetFiles(_strDirectory));
		}

		#endregion FileSave

		#region FileSelectRead

		[Fact]
		public void FileSelectRead_ReturnsNodeText()
		{
			string strValue;
			Assert.True(new OptionXml(WriteFile(cstrXml)).FileSelectRead("/Option/Name", out strValue));
			Assert.Equal("old", strValue);
		}

		[Fact]
		public void FileSelectRead_MissingNodeAndInvalidXPathReturnFalse()
		{
			string strValue;
			OptionXml optionXml = new OptionXml(WriteFile(cstrXml));

			// A well-formed XPath that matches nothing fails without a message.
			Assert.False(optionXml.FileSelectRead("/Option/Missing", out strValue));
			Assert.Equal(string.Empty, optionXml.strErrorMsg);

			Assert.False(optionXml.FileSelectRead("/Option[", out strValue));
			// A syntax error in the XPath is reported through strErrorMsg.
			Assert.NotEqual(string.Empty, optionXml.strErrorMsg);
		}

		#endregion FileSelectRead

		#region FileSelectWrite

		[Fact]
		public void FileSelectWrite_SavesNewText()
		{
			string strFilePath = WriteFile(cstrXml);
			Assert.True(new OptionXml(strFilePath).FileSelectWrite("/Option/Name", "new"));
			Assert.Equal("new", ReadNode(strFilePath, "/Option/Name").InnerText);
		}

		[Fact]
		public void FileSelectWrite_NodesWithoutTextGetText()
		{
			string strFilePath = WriteFile(cstrXml);
			OptionXml optionXml = new OptionXml(strFilePath);

			// 子ノードにテキストが無い場合は先頭に入る
			Assert.True(optionXml.FileSelectWrite("/Option/Group", "text"));
			// OuterXml shows that the text was inserted before the existing Item element rather
			// than replacing it.
			Assert.Equal("<Group>text<Item /></Group>", ReadNode(strFilePath, "/Option/Group").OuterXml);

			// 子ノードが無い場合
			Assert.True(optionXml.FileSelectWrite("/Option/Group/Item", "item"));
			Assert.Equal("item", ReadNode(strFilePath, "/Option/Group/Item").InnerText);
		}

		[Fact]
		public void FileSelectWrite_MissingNodeLeavesFileAndLogs()
		{
			string strFilePath = WriteFile(cstrXml);
			// Built the same way as FileLogger's path: base directory plus component name plus
			// ".log".
			string strLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XmlIf.log");
			// The log may already hold lines from earlier tests in the same process, so its old
			// content is recorded first.
			string strLogBefore = File.Exists(strLogPath) ? File.ReadAllText(strLogPath) : string.Empty;

			Assert.False(new OptionXml(strFilePath).FileSelectWrite("/Option/Missing", "new"));
			// The file text is compared character for character, so any re-save would fail this
			// check.
			Assert.Equal(cstrXml, File.ReadAllText(strFilePath));
			// Substring skips the earlier content and checks only what this call appended.
			Assert.Contains("Xnode is null", File.ReadAllText(strLogPath).Substring(strLogBefore.Length));
		}

		#endregion FileSelectWrite
	}
}
