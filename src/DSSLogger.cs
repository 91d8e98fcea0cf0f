/*
 * Provides file-based error logging. LogManager hands out a FileLogger for a component, and that
 * logger appends one tab-separated line per Error or Fatal call to a file named after the
 * component in the application's base directory. Each of the four public logging methods passes
 * its level constant into a single Write routine, so the line layout and file location are decided
 * in one place.
 */
using System;
using System.IO;

namespace DSS.DSSLogger
{
	/// <summary>
	/// ログを出力するComponentの種類。LogFile名になる。
	/// </summary>
	public enum ComponentType
	{
		/// <summary>
		/// The member name becomes the log file name, giving XmlIf.log; the tests read that file by
		/// this exact name.
		/// </summary>
		XmlIf,
	}

	/// <summary>
	/// ログ出力インターフェース
	/// </summary>
	public interface IDssLog
	{
		/// <summary>
		/// Errorログを出力する
		/// </summary>
		void Error(string strClassName, string strMethodName, string strMessage);

		/// <summary>
		/// Errorログを例外のメッセージ付きで出力する
		/// </summary>
		void Error(string strClassName, string strMethodName, string strMessage, Exception exception);

		/// <summary>
		/// Fatalログを出力する
		/// </summary>
		void Fatal(string strClassName, string strMethodName, string strMessage);

		/// <summary>
		/// Fatalログを例外のメッセージ付きで出力する
		/// </summary>
		void Fatal(string strClassName, string strMethodName, string strMessage, Exception exception);
	}

	/// <summary>
	/// ロガーを取得する。
	/// </summary>
	public static class LogManager
	{
		#region public Method

		/// <summary>
		/// Component毎のLogFileにLogを出力するロガーを返す
		/// </summary>
		public static IDssLog GetFileLogger(ComponentType componentType)
		{
			// Creates a fresh logger on each call. Separate instances for the same component still
			// write to the same file, because the path depends only on the component.
			return new FileLogger(componentType);
		}

		#endregion public Method
	}

	/// <summary>
	/// 実行中プログラムのフォルダにある「Component名.log」に1行ずつ追記する。
	/// </summary>
	internal class FileLogger : IDssLog
	{
		#region 定数

		private const string			cstrLevelError						= "Error";						// ログレベル
		private const string			cstrLevelFatal						= "Fatal";						// ログレベル
		private const string			cstrLogExtension					= ".log";						// 拡張子

		#endregion 定数

		#region フィールド

		/// <summary>
		/// Set once in the constructor and only read afterwards by Write.
		/// </summary>
		private string					_strLogFilePath						= string.Empty;					// LogFileパス

		#endregion フィールド

		#region public Method

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FileLogger(ComponentType componentType)
		{
			// Uses the application's base directory rather than the current working directory, so
			// the log location does not depend on where the process was started.
			_strLogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
										   componentType.ToString() + cstrLogExtension);
		}

		/// <summary>
		/// Errorログを出力する
		/// </summary>
		public void Error(string strClassName, string strMethodName, string strMessage)
		{
			Write(cstrLevelError, strClassName, strMethodName, strMessage, null);
		}

		/// <summary>
		/// Errorログを例外のメッセージ付きで出力する
		/// </summary>
		public void Error(string strClassName, string strMethodName, string strMessage, Exception exception)
		{
			Write(cstrLevelError, strClassName, strMethodName, strMessage, exception);
		}

		/// <summary>
		/// Fatalログを出力する
		/// </summary>
		public void Fatal(string strClassName, string strMethodName, string strMessage)
		{
			Write(cstrLevelFatal, strClassName, strMethodName, strMessage, null);
		}

		/// <summary>
		/// Fatalログを例外のメッセージ付きで出力する
		/// </summary>
		public void Fatal(string strClassName, string strMethodName, string strMessage, Exception exception)
		{
			Write(cstrLevelFatal, strClassName, strMethodName, strMessage, exception);
		}

		#endregion public Method

		#region private Method

		/// <summary>
		/// 日時、レベル、Class名、Method名、メッセージ(例外があればそのメッセージも)を1行追記する
		/// </summary>
		private void Write(string strLevel, string strClassName, string strMethodName, string strMessage, Exception exception)
		{
			// string.Join writes a null class, method or message as an empty field, so the line
			// keeps the same tab-separated column count.
			string strLine = string.Join("\t",
										 DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"),
										 strLevel,
										 strClassName,
										 strMethodName,
										 strMessage);
			// Only the exception's Message is appended as an extra column; stack trace and inner
			// exceptions are not written.
			if (exception != null)
			{
				strLine += "\t" + exception.Message;
			}
			// AppendAllText creates the file if it is missing and reopens it on every call. IO
			// errors are not caught here and reach the caller.
			File.AppendAllText(_strLogFilePath, strLine + Environment.NewLine);
		}

		#endregion private Method
	}
}
