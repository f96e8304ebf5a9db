/*
 * Runs a configured SQL query, writes its rows to a CSV file, and posts that file with an
 * in-memory column map as a multipart form. File paths combine the Common Documents folder, the
 * entry assembly's company name and its name; settings come from the matching .ini file.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Net.Http;
using System.Reflection;
using System.Diagnostics;
using System.Text;

namespace BraroRex
{
	class Program
	{
		static void Main(string[] args)
		{
			Assembly assembly = Assembly.GetEntryAssembly();
			String prefix = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + FileVersionInfo.GetVersionInfo(assembly.Location).CompanyName + "\\" + assembly.GetName().Name;

			using (MemoryStream ms = new MemoryStream())
			using (FileStream fs = File.Create(prefix + ".csv"))
			{
				IniFile iniFile = new IniFile(prefix + ".ini");
				String line = iniFile.Read("Columns");

				foreach (String column in line.Split(','))
				{
					// Each map row pairs a column name with itself, so "Sku" gives "Sku,Sku".
					Write(ms, column + "," + column + "\n");
				}
				Write(fs, line + "\n");

				using (SqlConnection connection = new SqlConnection(iniFile.Read("ConnectionString")))
				{
					connection.Open();
					SqlCommand command = new SqlCommand(iniFile.Read("Sql"), connection);

					using (SqlDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							for (int i = 0; i < reader.FieldCount; i++)
							{
								if (i > 0)
								{
									Write(fs, ",");
								}
								Write(fs, "\"");
								// Every field is quoted and embedded quotes are doubled, so a
								// value a"b becomes "a""b".
								Write(fs, reader[i].ToString().Replace("\"", "\"\"") + "\"");
							}
							Write(fs, "\n");
						}
					}
				}

				using (HttpClient httpClient = new HttpClient())
				{
					MultipartFormDataContent content = new MultipartFormDataContent();
					content.Add(new StringContent(iniFile.Read("BranchId")), "branch_id");
					content.Add(new StringContent(iniFile.Read("Token")), "token");
					// Both streams were left at their end after writing; rewinding makes
					// StreamContent send them from the start.
					ms.Position = 0;
					content.Add(new StreamContent(ms), "map", "map.csv");
					fs.Position = 0;
					content.Add(new StreamContent(fs), "products", "products.csv");
					var postTask = httpClient.PostAsync(iniFile.Read("Uri"), content);
					postTask.Wait();
					var readTask = postTask.Result.Content.ReadAsStringAsync();
					readTask.Wait();

					// Success needs both status 200 and a body of exactly OK; otherwise the
					// response and its body are printed.
					if (postTask.Result.StatusCode != System.Net.HttpStatusCode.OK || readTask.Result != "OK")
					{
						Console.WriteLine(postTask.Result.ToString());
						Console.WriteLine(readTask.Result);
					}
				}
			}
		}

		private static void Write(Stream stream, String s)
		{
			Byte[] ba = Encoding.UTF8.GetBytes(s);
			stream.Write(ba, 0, ba.Length);
		}
	}
}
