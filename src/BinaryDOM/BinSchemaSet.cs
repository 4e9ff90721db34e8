/*
 * Holds the loaded binary schemas together with records of problems found while loading schemas
 * and documents. Schemas come from the schema folder in parallel (`LoadSchemas`) or from a single
 * file (`LoadSchema`). Only valid schemas are added, but every attempt leaves an error entry.
 * `LoadDocument` tries the document definitions of every schema in turn, optionally filtered by
 * file extension, and returns the first read that is accepted. `LoadDocumentAs` instead picks the
 * definition by MIME type. Error entries accumulate across calls until `ClearErrors`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
    public class BinSchemaSet : List<BinSchema>
    {
        public BinSchemaSet()
        {
            SchemaUtils.CheckLicense();
            SchemaErrors = [];
            DocumentErrors = [];
        }

        public void ClearErrors()
        {
            this.SchemaErrors.Clear();
            this.DocumentErrors.Clear();
        }

        /// <summary>
        /// One entry per schema file attempted, added even when the file failed or produced no
        /// valid schema.
        /// </summary>
        public List<BinSchemaValidationEntry> SchemaErrors { get; private set; }
        
        /// <summary>
        /// One entry per document definition tried, plus an entry with a null definition whenever
        /// no definition was accepted.
        /// </summary>
        public List<BinDocumentValidationEntry> DocumentErrors { get; private set; }

        /// <summary>
        /// Returns how many schemas this call added; for example, 5 schemas before and 3 valid
        /// files gives 3.
        /// </summary>
        public int LoadSchemas()
        {
            int old_count = this.Count;

            string folder = FileManager.GetFolder(FileLocation.LOC_BINSCHEMAS);

            object lock_object = new();
            // Each file is parsed on its own PLINQ worker with its own parser, so parsers are
            // never shared between workers. The order in which schemas and entries are added
            // follows completion, not file order.
            Directory.GetFiles(folder).AsParallel()
                .Select(file =>
                {
                    var reader = new BinSchemaParser();
                    reader.AddIncludeFolder(folder);
                    var schema_entry = new BinSchemaValidationEntry(Path.GetFileName(file));
                    BinSchema schema = null;
                    try
                    {
                        using var input = new StreamReader(file);
                        schema = BinSchema.Read(reader, input, (sender, e) =>
                        {
                            // Debug-level events are dropped; every other severity is recorded
                            // against this file.
                            if (e.Severity != SeverityType.Debug)
                                schema_entry.Add(e);
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failure to open or parse the file is recorded as an Error entry
                        // instead of propagating, so one bad file does not stop the others.
                        schema_entry.Add(new BinValidationEventArgs(new BinSchemaException(null, ex.Message, ex), SeverityType.Error));
                    }
                    return (schema_entry, schema);
                })
                .ForAll(x =>
                {
                    // Merging happens under one lock because `List` is not safe for concurrent
                    // `Add`.
                    lock(lock_object)
                    {
                        this.SchemaErrors.Add(x.schema_entry);
                        if (x.schema is not null && x.schema.IsValid)
                            this.Add(x.schema);
                    }
                });
            return this.Count - old_count;
        }

        public bool LoadSchema(string filename)
        {
            string folder = FileManager.GetFolder(FileLocation.LOC_BINSCHEMAS);

            var reader = new BinSchemaParser();
            reader.AddIncludeFolder(folder);

            BinSchema schema = null; 

            var schema_entry = new BinSchemaValidationEntry(Path.GetFileName(filename));
            // Recorded before parsing, so the entry exists even when reading throws.
            this.SchemaErrors.Add(schema_entry); 

            try
            {
                using var input = new StreamReader(filename);
                schema = BinSchema.Read(reader, input, (sender, e) =>
                {
                    if (e.Severity != SeverityType.Debug)
                        schema_entry.Add(e);
                });
            }
            catch (Exception ex)
            {
                schema_entry.Add(new BinValidationEventArgs(new BinSchemaException(null, ex.Message, ex), SeverityType.Error));
            }

            // Returns true only when a valid schema was added; parse errors leave a record in the
            // entry and give false.
            if (schema is not null && schema.IsValid)
            {
                this.Add(schema);
                return true;
            }
            return false;
        }

        public BinStreamDocument LoadDocument(string filename, bool use_ext, bool detect_dependencies)	
        {
            FileStream input = File.OpenRead(filename);			

            string ext = null;
            // For example, "data.bin" gives "bin" once the leading dot is removed. The match
            // against a definition's extensions is exact and case-sensitive.
            if (use_ext)
            {
                ext = Path.GetExtension(filename);
                if (!string.IsNullOrEmpty(ext))
                    ext = ext[1..];
            }

            foreach (var schema in this)
            {
                foreach (var doc in schema.Documents)
                {
                    var matched = false;
                    if (!string.IsNullOrEmpty(ext))
                    {
                        // check extension	
                        foreach (var e in doc.Extensions)
                        {
                            if (ext == e)
                            {
                                matched = true;
                                break;
                            }
                        }
                    }
                    // With `use_ext` set but no extension on the file name, no definition can
                    // match, and the method ends at "No schema found".
                    if (!use_ext || matched)
                    {
                        var doc_error = new BinDocumentValidationEntry(doc);
                        this.DocumentErrors.Add(doc_error);
                        // Each attempt wraps the same `FileStream`. A rejected attempt is detached
                        // so that the stream stays open for the next definition.
                        BinStreamDocument datastream = new(input)
                        {
                            DetectDependencies = detect_dependencies,
                            Schema = schema
                        };

                        try
                        {
                            // Rewinds the stream so that each attempt starts from byte 0, whatever
                            // an earlier failed attempt had read.
                            input.Position = 0;
                            datastream.Read((sender, e) =>
                            {
                                if (e.Severity != SeverityType.Debug)
                                    doc_error.Add(e);
                            });
                            // A read is accepted only when it produced schema info that reports
                            // itself valid; a missing or invalid result moves on to the next
                            // definition.
                            if (datastream.SchemaInfo is not null)
                            {
                                if (!datastream.SchemaInfo.Validity)
                                {
                                    datastream.Detach();
                                    datastream = null;
                                }
                            }
                            else
                            {
                                datastream.Detach();
                                datastream = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            doc_error.Add(new BinEventArgs(new BinException(null, ex.Message, ex), SeverityType.Error));
                            datastream.Detach();
                            datastream = null;
                        }
                        // On success the returned document keeps the `FileStream` open; it is
                        // disposed here only when nothing matched.
                        if (datastream is not null)
                            return datastream;
                    }
                }
            }
            var de = new BinDocumentValidationEntry(null);
            de.Add(new BinEventArgs(new BinException(null, "No schema found for this document"), SeverityType.Error));
            this.DocumentErrors.Add(de);
            input.Dispose();
            return null;
        }

        public BinStreamDocument LoadDocumentAs(string filename, string mime, bool detect_dependencies)
        {
            // An empty MIME type returns null without adding any error entry.
            if (string.IsNullOrEmpty(mime)) return null;

            var matched = false;
            foreach (var schema in this)
            {
                foreach (var doc in schema.Documents)
                {
                    foreach (var m in doc.MimeTypes)
                    {
                        // Only the first definition that lists this MIME type is tried, and its
                        // outcome is returned even when it is null. Further definitions are not
                        // tried, and no "No schema found" entry is added in that case.
                        if (mime == m)
                        {
                            matched = true;
                            break;
                        }
                    }
                    if (matched)
                    {
                        // The file is opened only once a definition matches, so an unknown MIME
                        // type never touches the file.
                        FileStream input = File.OpenRead(filename);

                        var doc_error = new BinDocumentValidationEntry(doc);
                        this.DocumentErrors.Add(doc_error);
                        var datastream = new BinStreamDocument(input)
                        {
                            DetectDependencies = detect_dependencies,
                            Schema = schema
                        };

                        try
                        {
                            datastream.Read((sender, e) =>
                            {
                                if (e.Severity != SeverityType.Debug)
                                    doc_error.Add(e);
                            });
                            if (datastream.SchemaInfo is not null)
                            {
                                if (!datastream.SchemaInfo.Validity)
                                {
                                    // A rejected or failed read closes the document, and null is
                                    // then returned at the end of this branch.
                                    datastream.Close();
                                    datastream = null;
                                }
                            }
                            else
                            {
                                datastream.Close();
                                datastream = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            doc_error.Add(new BinEventArgs(new BinException(null, ex.Message, ex), SeverityType.Error));
                            datastream.Close();
                            datastream = null;
                        }
                        return datastream;
                    }
                }
            }
            var de = new BinDocumentValidationEntry(null);
            de.Add(new BinEventArgs(new BinException(null, "No schema found for this document"), SeverityType.Error));
            this.DocumentErrors.Add(de);
            return null;
        }
    }
}
