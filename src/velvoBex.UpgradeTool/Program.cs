/*
 * Reads every stored row from the input tree, runs its XML root through one EntityUpgrader, and
 * saves it under the folder of the entity type the upgrade returns, so a rule that renames a type
 * moves the file to another folder. The input folder name is the only source of the starting type.
 * A null type counts the row as deleted. The first failing file ends the whole run with exit code
 * 1; otherwise the run ends with totals and the highest rule number.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;

namespace velvoBex.Net.UpgradeTool
{
    /// <summary>
    /// Upgrades stored entities: each file &lt;inDir&gt;/&lt;entity type&gt;/&lt;id&gt;.xml stands for one stored row
    /// (type + XML); the upgraded ones go to &lt;outDir&gt;/&lt;entity type&gt;/&lt;id&gt;.xml, the deleted ones are not written.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Characters are not checked against the XML character ranges on read or on write, so text
        /// holding such characters can load and be saved back unchanged. Whitespace-only nodes are
        /// dropped on read so that the writer's indentation is the only layout in the output.
        /// </summary>
        private static readonly XmlReaderSettings ReaderSettings = new XmlReaderSettings { CheckCharacters = false, IgnoreWhitespace = true };
        private static readonly XmlWriterSettings WriterSettings = new XmlWriterSettings { CheckCharacters = false, Indent = true };

        /// <summary>
        /// Returns 2 for wrong arguments, 1 at the first file that throws, and 0 after all files.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: velvoBex.UpgradeTool <inDir> <outDir>");
                return 2;
            }

            var upgrader = new EntityUpgrader();
            int upgraded = 0, deleted = 0;
            // Ordinal sorting gives the same processing and console order on every run, whatever
            // order the file system lists entries in.
            foreach (var typeDirectory in Directory.GetDirectories(args[0]).OrderBy(path => path, StringComparer.Ordinal))
            {
                // For example, <inDir>/Foo/1.xml gives entity type "Foo" and output file name
                // "1.xml".
                var entityType = Path.GetFileName(typeDirectory);
                // Only .xml files directly in the type folder are read; deeper folders are not
                // searched.
                foreach (var file in Directory.GetFiles(typeDirectory, "*.xml").OrderBy(path => path, StringComparer.Ordinal))
                {
                    var name = Path.GetFileName(file);
                    try
                    {
                        XDocument document;
                        using (var reader = XmlReader.Create(file, ReaderSettings))
                            document = XDocument.Load(reader);

                        // The root element is changed in place, so saving this same document
                        // writes the upgraded XML.
                        var newType = upgrader.Upgrade(entityType, document.Root);
                        if (newType == null)
                        {
                            deleted++;
                            Console.WriteLine($"deleted  {entityType}/{name}");
                            continue;
                        }

                        // CreateDirectory returns the folder whether or not it already exists, so
                        // many files of one type can share it.
                        var outDirectory = Directory.CreateDirectory(Path.Combine(args[1], newType)).FullName;
                        using (var writer = XmlWriter.Create(Path.Combine(outDirectory, name), WriterSettings))
                            document.Save(writer);
                        upgraded++;
                        Console.WriteLine($"upgraded {newType}/{name}");
                    }
                    catch (Exception e)
                    {
                        // Files already written stay in the output folder; the files after this
                        // one are not processed.
                        Console.Error.WriteLine($"{file}: {e.Message}");
                        return 1;
                    }
                }
            }

            // LastNumber is the highest rule Number, or 0 when no rules were found.
            Console.WriteLine($"upgraded {upgraded}, deleted {deleted}, last rule {upgrader.LastNumber}");
            return 0;
        }
    }
}
