/*
 * Reads and writes single values in one XML file whose path is fixed when the instance is built.
 * Each read or write call loads the whole file afresh through FileLoad and finds one node by
 * XPath. A write then hands the changed document to FileSave. FileSave writes the document to a
 * side file next to the target and moves it over the target, so the target is replaced only after
 * the whole document has been written out. Failures come back as false; some also leave the
 * exception text in strErrorMsg, and the save-related checks write to the component log.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using DSS.DSSLogger;
using System.Xml.XPath;

namespace OptionXML
{
    /// <summary>
    /// 旧タイプのXMLファイルを出力する。
    /// </summary>
    /// <remarks>
    /// アプリケーション毎に個別のXMLファイル作成したいときに使用。
    /// </remarks>
    public class OptionXml
    {
        #region 定数

        private const string			cstrClassNameOptionXml				= "OptionXml";					// Class名
        private const string			cstrMethodNameFileSave				= "FileSave";					// Method名
        private const string			cstrMethodNameFileSelectWrite		= "FileSelectWrite";			// Method名
        private const string            cstrInfoMethodStart					= "Method_Start";               // ログ用(Method処理開始)
        private const string            cstrInfoMethodEnd					= "Method_End";                 // ログ用(Method処理終了)
        private const string            cstrErrorInvalidValuestrFilePath    = "_strFilePath invalid value"; // ログ用(Method内Check)
        private const string			cstrErrorTooLongFileName			= "filePath too Long";			// ログ用(Method内Check)
        private const string			cstrErrorOverRetryTmpFileCreate		= "TmpFile Create over count";	// ログ用(Method内Check)
		private const string			cstrErrorFailedLoadFile				= "File.Load failed";			// ログ用(Method内Check)
		private const string			cstrErrorNullXnode					= "Xnode is null";				// ログ用(Method内Check)
		private const string			cstrFatalXmlException				= "exception:XmlException";		// ログ用(例外Catch)
		private const string			cstrFatalUnauthorizedAccessException = "exception:nauthorizedAccessException";		// ログ用(例外Catch)
		private const string			cstrFatalIoException				= "exception:IOException";		// ログ用(例外Catch)
		private const string			cstrFatalXPathException				= "exception:XPathException";	// ログ用(例外Catch)
		private const string			strTmpExtension						= ".OptionXML";					// 拡張子
		/// <summary>
		/// Number of side-file names FileSave tries before giving up; the first is the target path
		/// plus strTmpExtension, the rest are numbered variants built in its finally block.
		/// </summary>
		private const int				intRetryTmpFileCreate				= 10;
		/// <summary>
		/// Upper bound for the length of the side-file path, checked against the target path plus
		/// strTmpExtension.
		/// </summary>
		private const int				intFileMaxPath						= 259;

        #endregion 定数

        #region フィールド

        private IDssLog					logging								= LogManager.GetFileLogger(ComponentType.XmlIf);
															                                                // Component毎のLogFileにLogを出力

        private string					_strFilePath						= string.Empty;					// XMLファイルパス
		/// <summary>
		/// Cleared at the start of every public method and filled with an exception message on some
		/// failures; checks that fail without an exception leave it empty.
		/// </summary>
		private string					_strErrorMsg						= string.Empty;					// エラーメッセージ

		#endregion フィールド

        #region プロパティ
		/// <summary>
		/// エラーメッセージプロパティ
		/// </summary>
		public string strErrorMsg                                                                       // エラーメッセージ
		{
			get
			{
				return _strErrorMsg;	
			}
		}
        #endregion プロパティ


        #region public Method

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionXml(string strFilePath)
		{
			// A drive-relative path such as "C:data.xml" gets a separator inserted after the
			// colon, becoming "C:\data.xml" on Windows; other paths, including null and empty, are
			// kept as given.
			if (string.IsNullOrEmpty(strFilePath) == false &&
				strFilePath.Length >= 3 && strFilePath[1] == Path.VolumeSeparatorChar && strFilePath[2] != Path.DirectorySeparatorChar)
			{
				_strFilePath = strFilePath.Insert(2, Path.DirectorySeparatorChar.ToString());
			}
			else
			{
				_strFilePath = strFilePath;
			}
		}

		/// <summary>
		/// XMLドキュメントをロードする
		/// </summary>
		public bool FileLoad(out XmlDocument xmlDoc)
		{
			_strErrorMsg = string.Empty;

			xmlDoc = new XmlDocument();
			// With no resolver, external resources referenced by the document are not fetched
			// during Load.
			xmlDoc.XmlResolver = null;

			// An empty path fails without setting strErrorMsg and without logging.
			if (_strFilePath == null ||
				_strFilePath == string.Empty)
			{
				return false;
			}

			// Only the listed exception types become false with their message; any other exception
			// from Load reaches the caller.
			try
			{
				xmlDoc.Load(_strFilePath);
			}
			catch (FileNotFoundException e1)
			{
				_strErrorMsg = e1.Message;
				return false;
			}
			catch (XmlException e2)
			{
				_strErrorMsg = e2.Message;
				return false;
			}
			catch (ArgumentException e3)
			{
				_strErrorMsg = e3.Message;
				return false;
			}
			catch (NotSupportedException e4)
			{
				_strErrorMsg = e4.Message;
				return false;
			}
			catch (DirectoryNotFoundException e5)
			{
				_strErrorMsg = e5.Message;
				return false;
			}
			catch (UriFormatException e6)
			{
				_strErrorMsg = e6.Message;
				return false;
			}
			return true;
		}


		/// <summary>
		/// XMLドキュメントを保存する
		/// </summary>
		public bool FileSave(XmlDocument xmlDoc)
		{
			_strErrorMsg = string.Empty;

			if (_strFilePath == null ||
				_strFilePath == string.Empty)
			{
				logging.Error(cstrClassNameOptionXml,
							  cstrMethodNameFileSave,
							  cstrErrorInvalidValuestrFilePath);
				return false;
			}

			// The side-file name is the path plus 10 characters, so a 250-character path gives 260
			// and is refused; a null document is also refused here, under the same log message.
			if (_strFilePath.Length + strTmpExtension.Length > intFileMaxPath ||
				xmlDoc == null)
			{
				logging.Error(cstrClassNameOptionXml,
							  cstrMethodNameFileSave,
							  cstrErrorTooLongFileName);
				return false;
			}

			string  strTmpPath = _strFilePath + strTmpExtension;
			bool	blnIsSaved;
			// The counter is raised inside the body, and the loop is left either by a break after
			// a successful save or by the return once ten names have been tried.
			for (int intRetryCount = 0; intRetryCount < intRetryTmpFileCreate; )
			{
				blnIsSaved = false;
				try
				{
					intRetryCount ++;
					// An existing file with this name is left alone and the next name is tried, as
					// is a name whose save throws an access or I/O error.
					if (File.Exists(strTmpPath) == false)
					{
						xmlDoc.Save(strTmpPath);
						blnIsSaved = true;
						break;
					}
					blnIsSaved = false;
				}
				catch(XmlException e)
				{
					blnIsSaved = false;
					_strErrorMsg = e.Message;
					logging.Fatal(cstrClassNameOptionXml, 
								 cstrMethodNameFileSave, 
								 cstrFatalXmlException, e);
					return false;
				}
				catch(UnauthorizedAccessException)
				{
					logging.Fatal(cstrClassNameOptionXml,
								 cstrMethodNameFileSave,
								cstrFatalUnauthorizedAccessException);
					blnIsSaved = false;
				}
				catch(IOException)
				{
					logging.Fatal(cstrClassNameOptionXml,
								 cstrMethodNameFileSave,
								cstrFatalIoException);
					blnIsSaved = false;
				}
				finally
				{
					// After the first failed try the number is 0, so ".OptionXML" is cut to
					// ".OptionXM" and "0" is appended, turning "data.xml.OptionXML" into
					// "data.xml.OptionXM0"; the next failure gives "data.xml.OptionXM1", and so
					// on.
					if (blnIsSaved == false)
					{
						int		intTmpExtentionNumber = intRetryCount - 1;				// 拡張番号。Tmpファイル作成時と同じ値。
						string	strCountExtension = intTmpExtentionNumber.ToString();	// 拡張番号を拡張子に組み込むための文字列
						StringBuilder sbExtension = new StringBuilder(strTmpExtension, 0,
														strTmpExtension.Length - strCountExtension.Length,
														strTmpExtension.Length );		// 拡張子作成用StringBuilder
						sbExtension.Append(strCountExtension);							// 拡張部分を末尾カウントの拡張子に置き換え
						strTmpPath = Path.ChangeExtension(strTmpPath, sbExtension.ToString()); // 拡張子を指定した値に変更
					}
				}
				// Reached only after a failed try; the tenth failure ends the method with false
				// and an empty strErrorMsg.
				if (intRetryCount >= intRetryTmpFileCreate)
				{
					logging.Error(cstrClassNameOptionXml,
								 cstrMethodNameFileSave,
								 cstrErrorOverRetryTmpFileCreate);
					return false;
				}
			}
			try
			{
				// The temp file replaces the original in one move, so a failed move leaves the
				// original in place. A first save, with no original yet, also passes.
				File.Move(strTmpPath, _strFilePath, true);
			}
			catch(UnauthorizedAccessException e0)
			{
				_strErrorMsg = e0.Message;
				// If the temp copy cannot be moved in place, it is deleted so it does not block
				// later saves.
				File.Delete(strTmpPath);
				logging.Error(cstrClassNameOptionXml,
									cstrMethodNameFileSave,
									cstrFatalUnauthorizedAccessException, e0);
				return false;
			}
			catch(IOException e)
			{
				_strErrorMsg = e.Message;
				File.Delete(strTmpPath);
				logging.Error(cstrClassNameOptionXml,
									cstrMethodNameFileSave, 
									 cstrFatalIoException, e);
				return false;
			}
			return true;
		}

		/// <summary>
		/// XMLPath中の値をStringで返す
		/// </summary>
		public bool FileSelectRead(string strXPath, out string strValue)
		{
			_strErrorMsg = string.Empty;
			strValue     = string.Empty;

			XmlDocument	xmlDoc;


			// The file is read again on every call, so changes made on disk since the last call
			// are seen.
			if (FileLoad(out xmlDoc) == false)
			{
				return false;
			}


			try
			{
				XmlNode xmlNode = xmlDoc.SelectSingleNode(strXPath);

				// A missing node returns false with strErrorMsg left empty.
				if (xmlNode == null)
				{
					return false;
				}

				// Only the first child of type Text is read; an element holding just child
				// elements, CDATA or nothing returns true with an empty value.
				if (xmlNode.FirstChild != null)
				{
					for (int intLoopA = 0; intLoopA < xmlNode.ChildNodes.Count; intLoopA++)
					{
						if (xmlNode.ChildNodes[intLoopA].NodeType == XmlNodeType.Text)
						{
							strValue = xmlNode.ChildNodes[intLoopA].Value;
							break;
						}
					}
				}
			}
			catch (XPathException e)
			{
				_strErrorMsg = e.Message;

				return false;
			}

			return true;
		}

		/// <summary>
		/// 指定パス上のノードの値を書き換える。値無し(Nullではない)ノードは新規作成 
		/// </summary>
		public bool FileSelectWrite(string strXPath, string strValue)
		{
			_strErrorMsg = string.Empty;

			XmlDocument xmlDoc;


			// A load failure is logged here, while the exception text, if any, was already stored
			// by FileLoad.
			if (FileLoad(out xmlDoc) == false)
			{
				logging.Error(cstrClassNameOptionXml,
							  cstrMethodNameFileSelectWrite,
							  cstrErrorFailedLoadFile);
				return false;
			}


			try
			{
				XmlNode xmlNode = xmlDoc.SelectSingleNode(strXPath);

				if (xmlNode == null)
				{
					logging.Error(cstrClassNameOptionXml,
								  cstrMethodNameFileSelectWrite,
								  cstrErrorNullXnode);
					return false;
				}

				if (xmlNode.FirstChild != null)
				{
					int intLoopA;
					for (intLoopA = 0; intLoopA < xmlNode.ChildNodes.Count; intLoopA++)
					{
						if (xmlNode.ChildNodes[intLoopA].NodeType == XmlNodeType.Text)
						{
							xmlNode.ChildNodes[intLoopA].Value = strValue;
							break;
						}
					}
					// The loop reaches the end only when no Text child exists; then a new text
					// node is placed before the existing children, so <a><b/></a> becomes
					// <a>value<b/></a>.
					if (intLoopA >= xmlNode.ChildNodes.Count)
					{
						XmlNode newXNode = xmlDoc.CreateNode(XmlNodeType.Text, "", null);
						newXNode.Value = strValue;
						xmlNode.PrependChild(newXNode);
					}
				}
				else
				{
					// With no children at all, setting InnerText gives the node the value as its
					// only text.
					xmlNode.InnerText = strValue;
				}
			}
			catch (XPathException e)
			{
				_strErrorMsg = e.Message;

				logging.Fatal(cstrClassNameOptionXml,
							  cstrMethodNameFileSelectWrite,
							  cstrFatalXPathException, e);
				return false;
			}
			// The outcome of a write is the outcome of FileSave, which also sets strErrorMsg for
			// move and XML save failures.
			return FileSave(xmlDoc);
		}

		#endregion publicMethod
	}
}
