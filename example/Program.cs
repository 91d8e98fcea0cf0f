/*
 * Command-line tool that reads the text at an XPath in an XML file when given two arguments, or
 * writes a third argument there when given three, then prints the result.
 */
using System;
using OptionXML;

namespace OptionXmlExample
{
	/// <summary>
	/// XMLファイルの指定パスの値を読む(VALUE無し)か書く(VALUE有り)。
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("usage: dotnet run --project example -- FILE XPATH [VALUE]");
				return 1;
			}

			OptionXml optionXml = new OptionXml(args[0]);
			bool blnResult;
			if (args.Length < 3)
			{
				string strValue;
				blnResult = optionXml.FileSelectRead(args[1], out strValue);
				Console.WriteLine(blnResult + " " + strValue);
			}
			else
			{
				blnResult = optionXml.FileSelectWrite(args[1], args[2]);
				Console.WriteLine(blnResult);
			}

			if (blnResult == false)
			{
				Console.WriteLine(optionXml.strErrorMsg);
			}
			// Returns 0 even when the read or write failed; only a missing argument yields exit
			// code 1.
			return 0;
		}
	}
}
