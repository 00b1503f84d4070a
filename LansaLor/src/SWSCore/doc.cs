/*
 * Stores and reads service-ticket documents in the documents database and sends them to browsers.
 * DocumentDAL works on Document objects in place: Insert calls the Service_Document_ADD procedure
 * and writes the new id back, and Select fills an existing object whose Document_Id is set. The
 * list and count queries cover only Security_Level 1 documents of a ticket. Document takes
 * defaults from its constructor, GetData reads a whole seekable stream into a byte array, and
 * Download chains Select with an HTTP attachment response.
 */
using System;
using System.Data;
using System.IO;
using MelneRex;
using MelneRex.Data;
using MelneRex.Cryptography;
using Newtonsoft.Json;
using StructureMap;
using Telerik.Web.UI;

namespace LansaLor.SWSCore;

public class DocumentDAL
{
    #region methods

    public static void Insert(Document document)
    {
        // The extension parameter is derived from FileName and includes the dot, e.g. "plan.pdf"
        // gives ".pdf".
        Database.GetConnDocs().ExecuteCommandWhileOpen(CommandType.StoredProcedure, new[]
            {
                Database.SetParam("@company_id", document.QualelixCompany_Id, ParameterDirection.Input, 0),
                Database.SetParam("@service_ticket_id", document.Service_Ticket_Id, ParameterDirection.Input, 0),
                Database.SetParam("@security_level", document.Security_Level, ParameterDirection.Input, 0),
                Database.SetParam("@file_name", document.FileName, ParameterDirection.Input, 255),
                Database.SetParam("@file_size", document.FileSize, ParameterDirection.Input, 0),
                Database.SetParam("@upload_date", document.UploadDate, ParameterDirection.Input, 0),
                Database.SetParam("@document_ext", Path.GetExtension(document.FileName), ParameterDirection.Input, 25),
                Database.SetParam("@user_code", document.UserCode, ParameterDirection.Input, 25),
                Database.SetParam("@user_description", document.UserDescription, ParameterDirection.Input, 50),
                Database.SetParam("@reference1", document.Reference_1, ParameterDirection.Input, 50),
                Database.SetParam("@reference2", document.Reference_2, ParameterDirection.Input, 50),
                Database.SetParam("@reference3", document.Reference_3, ParameterDirection.Input, 50),
                Database.SetParam("@file_data", document.FileData, ParameterDirection.Input, 0),
                Database.SetParam("@document_id", 0, ParameterDirection.Output, 0)
            }, cmd =>
                {
                    cmd.CommandText = "Service_Document_ADD";
                    using (var reader = cmd.ExecuteReader())
                    {
                        // The new id is read from the first column of the first result row, not
                        // from the @document_id output parameter; when no row comes back,
                        // Document_Id keeps its earlier value.
                        if (!reader.Read())
                            return;
                        document.Document_Id = int.Parse(reader[0].ToString());
                    }
                });
    }

    /// <summary>
    /// Fills ar in place from the row matching ar.Document_Id; with no match, every field keeps its
    /// prior value. Each column is cast directly, so a NULL in any of them throws.
    /// </summary>
    public static void Select(Document ar)
    {
        Database.GetConnDocs().ExecuteCommandWhileOpen(CommandType.Text, new[]
            {
                Database.SetParam("@Document_Id", ar.Document_Id, ParameterDirection.Input, 0)
            }, cmd =>
                {
                    cmd.CommandText = @"SELECT * FROM [SV_Service_Ticket_Documents] WHERE [Document_Id] = @Document_Id";
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (!reader.Read())
                            return;
                        ar.Document_Type_Id = (int)reader["Document_Type_Id"];
                        ar.FileData = (byte[])reader["FileData"];
                        ar.FileName = (string)reader["FileName"];
                        ar.FileSize = (int)reader["FileSize"];
                        ar.Reference_1 = (string)reader["Reference_1"];
                        ar.Reference_2 = (string)reader["Reference_2"];
                        ar.Reference_3 = (string)reader["Reference_3"];
                        ar.Security_Level = (int)reader["Security_Level"];
                        // The ticket id column is an int in the table but is kept as a string on
                        // Document.
                        ar.Service_Ticket_Id = ((int)reader["Service_Ticket_Id"]).ToString();
                        ar.QualelixCompany_Id = (int)reader["QualelixCompany_Id"];
                        ar.UploadDate = (DateTime)reader["UploadDate"];
                        ar.UserCode = (string)reader["UserCode"];
                        ar.UserDescription = (string)reader["UserDescription"];
                    }
                });
    }

    /// <summary>
    /// Returns an unexecuted SqlDataSource; the bound control runs the query, which lists only
    /// Security_Level 1 documents of the given ticket and company in Document_Id order. The ticket
    /// id is bound as a string parameter and the company id as Int32.
    /// </summary>
    public static System.Web.UI.WebControls.SqlDataSource GetServiceTicketDocuments(string serviceTicketId, int companyId)
    {
        var ds = new System.Web.UI.WebControls.SqlDataSource();
        ds.ConnectionString = Database.GetConnStrDocs();
        ds.SelectCommand = "SELECT Document_Id, UploadDate, UserDescription  " +
                           "FROM SV_Service_Ticket_Documents " +
                           " WHERE ((Security_Level = 1) AND (Service_Ticket_Id = @ServiceTicketId" +
                           ") AND (QualelixCompany_Id = @CompanyId))" +
                           "  ORDER BY Document_Id;";
        ds.SelectParameters.Add("ServiceTicketId", serviceTicketId);
        ds.SelectParameters.Add("CompanyId", DbType.Int32, companyId.ToString());
        return ds;
    }

    public static int GetCount(int serviceTicketId)
    {
        var count = 0;
        Database.GetConnDocs().ExecuteCommandWhileOpen(CommandType.Text, null, cmd =>
        {
            // The int ticket id is appended into the text; the count covers only Security_Level 1
            // rows, matching the list query.
            cmd.CommandText = "SELECT Count(1) FROM [SV_Service_Ticket_Documents] WHERE Security_Level = 1 AND Service_Ticket_Id = " + serviceTicketId;
            // If the scalar cannot be parsed, TryParse leaves count at 0.
            int.TryParse(cmd.ExecuteScalar().ToStringOrDefault("0"), out count);
        });
        return count;
    }
    #endregion
}

/// <summary>
/// Document entity with attributes for file data and metadata.
/// </summary>

public class Document
{
    #region members

    public int Document_Id;
    public int QualelixCompany_Id;
    public string Service_Ticket_Id;
    public int Security_Level;
    public string FileName;
    public int FileSize;
    public byte[] FileData;
    public int Document_Type_Id;
    public DateTime UploadDate;
    public string UserDescription;
    public string UserCode;
    public string Reference_1;
    public string Reference_2;
    public string Reference_3;

    #endregion

    #region constructors

    public Document()
    {
        Document_Id = 0;
        // Company 1 and Security_Level 1 are the defaults; level 1 is the only level the list and
        // count queries show.
        QualelixCompany_Id = 1;
        Service_Ticket_Id = "";
        Security_Level = 1;
        FileName = "";
        FileSize = 0;
        FileData = null;
        // Document_Type_Id comes from the DOCUMENT_TYPE_ID app setting; a missing or non-numeric
        // value leaves it at 0.
        int.TryParse(System.Configuration.ConfigurationManager.AppSettings["DOCUMENT_TYPE_ID"], out Document_Type_Id);
        UploadDate = DateTime.Parse("1899/12/30");
        UserDescription = "";
        UserCode = "";
        Reference_1 = "";
        Reference_2 = "";
        Reference_3 = "";
    }

    #endregion

    #region methods

    /// <summary>
    /// Reads from the start whatever the current Position, and restores Position afterwards even on
    /// error, so the stream must be seekable.
    /// </summary>
    public static byte[] GetData(Stream stream)
    {
        var oldPosition = stream.Position;
        stream.Position = 0;
        try
        {
            var buffer = new byte[4096];
            var bytesRead = 0;
            int chunkLength;
            while ((chunkLength = stream.Read(buffer, bytesRead, buffer.Length - bytesRead)) > 0)
            {
                bytesRead += chunkLength;
                // When the buffer fills, one extra byte is probed, and only if it exists is the
                // buffer doubled and that byte stored. Example: a 5000-byte stream fills 4096
                // bytes, the probe returns byte 4097, the buffer grows to 8192, and the next reads
                // bring bytesRead to 5000.
                if (bytesRead == buffer.Length)
                {
                    var nextByte = stream.ReadByte();
                    if (nextByte != -1)
                    {
                        var temp = new byte[buffer.Length * 2];
                        Buffer.BlockCopy(buffer, 0, temp, 0, buffer.Length);
                        Buffer.SetByte(temp, bytesRead, (byte)nextByte);
                        buffer = temp;
                        bytesRead++;
                    }
                }
            }
            var result = buffer;
            // The result is trimmed to the bytes read, so an empty stream gives a zero-length
            // array, while a stream of exactly 4096 bytes returns the buffer itself.
            if (buffer.Length != bytesRead)
            {
                result = new byte[bytesRead];
                Buffer.BlockCopy(buffer, 0, result, 0, bytesRead);
            }
            return result;
        }
        finally
        {
            stream.Position = oldPosition;
        }
    }

    /// <summary>
    /// Use HttpResponse to send requested Document to client.
    /// </summary>
    public static void Download(System.Web.HttpResponseBase response, int id)
    {
        var ar = new Document { Document_Id = id };
        DocumentDAL.Select(ar);
        var arr = ar.FileData;
        response.ClearContent();
        response.ClearHeaders();
        // The content type is looked up by file name through the dictionary registered in the
        // container.
        response.ContentType = ObjectFactory.GetInstance<IContentTypeDictionary>().GetFileContentType(ar.FileName);
        response.AppendHeader("content-disposition", "attachment; filename=" + ar.FileName);
        // Content-Length comes from the stored FileSize, not from the byte array, so the two must
        // agree.
        response.AppendHeader("content-length", ar.FileSize.ToString());
        response.BinaryWrite(arr);
        response.Flush();
        // End finishes the response after the bytes are flushed; the content and headers were
        // cleared first, so nothing written earlier is sent.
        response.End();

    }

    #endregion
}
