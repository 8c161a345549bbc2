/*
 * Loads edit-rule XML files that say, for each instruction, which arguments the editor shows or
 * hides, and answers questions about them while an instruction is being displayed.
 * CheckHiddenArgumentFeature copies the metadata registry file, every file it lists and a customer
 * rules file from the controller into /Temp. ReadXML then parses each copy into a static
 * dictionary that all instances share. IsHiddenArguments fetches the instruction's parameter list
 * from the controller once per name and sets the current instruction, which IsArgumentHidden and
 * GetMandatoryArgName depend on. Callers record column data per argument with
 * UpdateArgumentProperty, and the length and column methods then map positions between the full
 * text and the text with hidden arguments removed.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using FileSystem = DRAVEVIO.Robotics.Dcl.FileSystem;


namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Static fields hold the rules and the resolved instruction data that every instance shares.
    /// Instance fields hold one instance's current instruction and the column data of its
    /// arguments.
    /// </summary>
    class HiddenRapidArguments
    {
        /// <summary>
        /// Column data keyed by argument name, filled by UpdateArgumentProperty.
        /// GetTotalDeletedLength, IsMultilineAdjustRequired and both AdjustColumn methods enumerate
        /// it, so at least one UpdateArgumentProperty call must come before any of them.
        /// </summary>
        private Dictionary<string, ArgumentProperty> _dictArgProperty;
        

        /// <summary>
        /// Local copy of the customer rules file. IsFilePresentInTpuTempDirectory uses its absence
        /// to decide that the rules must be loaded again.
        /// </summary>
        private const string _desCUSTOMER_XML = "/Temp/rapid_edit_rules.xml";
        /// <summary>
        /// Source path checked and fetched through the controller file system, not through
        /// System.IO.
        /// </summary>
        private const string _srcCUSTOMER_XML = "(HOME$)/rapid_edit_rules.xml";
        /// <summary>
        /// Local copy of the registry, which names further rule files to fetch.
        /// </summary>
        private const string _dstXMLMetaDataRegFilePath = "/Temp/rapid_metadata_registry.xml";
        private const string _srcXMLMetaDataRegFilePath = "(INTERNAL$)/rapid_metadata_registry.xml";
        /// <summary>
        /// Instruction this instance is working on; string.Empty means none, and IsArgumentHidden
        /// then answers false. It is set by a successful IsHiddenArguments or by
        /// SetInstructionName.
        /// </summary>
        private string _instructionName;

        /// <summary>
        /// Set by the first CheckHiddenArgumentFeature call. After that, loading happens again only
        /// when the local customer copy has disappeared.
        /// </summary>
        private static bool _bIsFirstTimeFeatureChecked;

        /// <summary>
        /// Maps an instruction name to its argument rules, built up by ReadXML. The first file read
        /// that defines an instruction with at least one argument wins, because later definitions
        /// are skipped.
        /// </summary>
        static Dictionary<string, List<HiddenRapidArgumentInfo>> _dictHiddenRapidInstructionInfo;
        /// <summary>
        /// Parameter lists fetched from the controller, keyed by the name that GetInstructionInfo
        /// stores, which is the name that was asked for.
        /// </summary>
        static Dictionary<string, DRAVEVIO.Robotics.Dcl.Rapid.InstructionInfo> _dictInstructionParameter;
        /// <summary>
        /// Names already looked up on the controller, whether or not the lookup succeeded, so no
        /// lookup is repeated.
        /// </summary>
        static List<string> _listInstructionQueried;
        /// <summary>
        /// Becomes true once any Argument element has a showeditor attribute. Without that
        /// attribute, IsHiddenArgumentFeaturePresent reports false even when rules were loaded.
        /// </summary>
        static bool _bIsShowEditor;
       


        /// <summary>
        /// Checks the presence of XML file in the temp directory.
        /// </summary>
        /// <returns></returns>
        private static bool IsFilePresentInTpuTempDirectory()
        {
            // Returns false only when the controller has the customer file but its local copy is
            // missing. Every other case returns true, and the caller then skips loading.
            bool fileTrue = true;
            // fsys.FileExists checks paths on the controller, while File.Exists checks the local
            // /Temp copy.
            using (DRAVEVIO.Robotics.Dcl.FileSystem fsys = new DRAVEVIO.Robotics.Dcl.FileSystem())
            {
                if (fsys.FileExists(_srcCUSTOMER_XML))
                {
                    if (!File.Exists(_desCUSTOMER_XML))
                    {
                        DRAVEVIO.Robotics.Dcl.NetTrace.Write("[HA]File is not present in tpu\n");
                        // The old rules are dropped so the reload builds a new dictionary.
                        // Otherwise, because ReadXML skips names that are already present, the old
                        // entries would stay.
                        if (_dictHiddenRapidInstructionInfo != null)
                        {
                            _dictHiddenRapidInstructionInfo.Clear();
                            _dictHiddenRapidInstructionInfo = null;
                            _bIsShowEditor = false;
                        }
                        fileTrue = false;
                    }
                    else
                    {
                        DRAVEVIO.Robotics.Dcl.NetTrace.Write("[HA]File is present in tpu\n");
                    }
                }
                else if ((_dictHiddenRapidInstructionInfo != null) &&
                     (!fsys.FileExists(_srcXMLMetaDataRegFilePath)))
                {
                    // Neither source file exists on the controller. The rules are discarded but
                    // true is still returned, so nothing is reloaded and the feature reads as
                    // absent.
                    _dictHiddenRapidInstructionInfo.Clear();
                    _dictHiddenRapidInstructionInfo = null;
                    _bIsShowEditor = false;
                }
            }
            return fileTrue;
        }

        /// <summary>
        /// Checks the hidden argument feature present and loads the xml file if present.
        /// </summary>
        public static void CheckHiddenArgumentFeature()
        {
            try
            {
                // On the first call the file check is not evaluated, thanks to short-circuiting.
                // Later calls load again only when IsFilePresentInTpuTempDirectory returns false.
                if ((!_bIsFirstTimeFeatureChecked) ||  (!IsFilePresentInTpuTempDirectory()))
                {

                    // Set before loading, so a load that throws still counts as the first check.
                    _bIsFirstTimeFeatureChecked = true;
                    // Set cursor as hourglass
                    Cursor.Current = Cursors.WaitCursor;
                    // The cursor is set back in finally even if loading throws.
                    ProcessXMLFiles();
                }
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException((string)null, "CheckHiddenArgumentFeature", ex);
            }
            finally
            {
                // Set cursor as default arrow
                Cursor.Current = Cursors.Default;
            }
        }


        /// <summary>
        /// Gets whether Hidden Argument feature is present
        /// </summary>
        public static bool IsHiddenArgumentFeaturePresent
        {
            get
            {
                // Needs a non-empty rule set and at least one showeditor attribute seen by
                // ReadXML.
                if ((_dictHiddenRapidInstructionInfo != null) && (_dictHiddenRapidInstructionInfo.Count > 0 && (_bIsShowEditor)))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Copies the edit rule files to the temp directory and reads them
        /// </summary>
        private static void ProcessXMLFiles()
        {
            try
            {
                using (FileSystem lfs = new FileSystem())
                {

                    // Files listed in the registry are read before the customer file. Since
                    // ReadXML keeps the first rules for an instruction, the registry files take
                    // precedence when both define the same name.
                    if (lfs.FileExists(_srcXMLMetaDataRegFilePath))
                    {
                        // Brings the registry into /Temp; GetXmlFilesFromMetaDataRegFile reads
                        // only that local copy.
                        lfs.GetFileUsingPath(_srcXMLMetaDataRegFilePath, _dstXMLMetaDataRegFilePath);
                        // Returns null on error; then no listed file is read, but the customer
                        // file still is.
                        ArrayList xmlIdFilesList = GetXmlFilesFromMetaDataRegFile(_dstXMLMetaDataRegFilePath);
                        foreach (string xmlFileName in xmlIdFilesList ?? new ArrayList())
                        {
                            // A listed file whose local copy is missing is skipped without any
                            // report.
                            if (File.Exists(xmlFileName))
                            {
                                ReadXML(xmlFileName);
                            }
                        }
                    }
                    if (lfs.FileExists(_srcCUSTOMER_XML))
                    {
                        // The customer file is fetched again on every load, so a changed source
                        // replaces the old copy before it is read.
                        lfs.GetFileUsingPath(_srcCUSTOMER_XML, _desCUSTOMER_XML);
                        if (File.Exists(_desCUSTOMER_XML))
                        {
                            ReadXML(_desCUSTOMER_XML);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException((string)null, "ProcessXMLFiles", ex);
            }

        }

        /// <summary>
        /// Reads every rapid_metadata element of the local registry, fetches the file it names into
        /// /Temp and returns the local paths in document order. It returns null when the registry
        /// copy is missing or any step throws, and a file fetched before the failure is then not
        /// read.
        /// </summary>
        private static ArrayList GetXmlFilesFromMetaDataRegFile(string metadataFileName)
        {
            FileSystem lfs = null;
            XmlTextReader reader = null;
            ArrayList xmlFiles = new ArrayList();
            try
            {
                if (!File.Exists(metadataFileName))
                    return null;
                lfs = new FileSystem();
                reader = new XmlTextReader(metadataFileName);
                // Turns off resolution of external resources such as DTDs while parsing.
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "rapid_metadata")
                    {
                        // The source is prepath followed by postpath. For example, prepath "A/"
                        // and postpath "b.xml" give "A/b.xml", which is copied to "/Temp/b.xml". A
                        // missing attribute adds nothing, because concatenating null yields an
                        // empty piece.
                        string srcAddingRegXMLPath = reader.GetAttribute("prepath") + reader.GetAttribute("postpath");
                        string dstAddingRegXMLPath = "/Temp/" + reader.GetAttribute("postpath");
                        lfs.GetFileUsingPath(srcAddingRegXMLPath, dstAddingRegXMLPath);
                        // The path is added without checking that the copy arrived;
                        // ProcessXMLFiles checks that before reading.
                        xmlFiles.Add(dstAddingRegXMLPath);
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                xmlFiles = null;
                Dcl.ExceptionHelp.HandleException((string)null, "GetFilesFromMetaDataRegFilePath", ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (lfs != null)
                    lfs.Dispose();
            }
            return xmlFiles;
        }

        /// <summary>
        /// Reads the xml file and populates the Hash table with instruction and its mapped arguments
        /// </summary>
        private static void ReadXML(string xmlfile)
        {
            using (XmlTextReader reader = new XmlTextReader(xmlfile))
            {
                try
                {
                    // Created only when absent, so rules from several files collect in one
                    // dictionary over successive calls.
                    if (_dictHiddenRapidInstructionInfo == null)
                    {
                        _dictHiddenRapidInstructionInfo = new Dictionary<string, List<HiddenRapidArgumentInfo>>();
                    }
                    reader.XmlResolver = null;
                    // Whitespace nodes are dropped, so the loops below see element nodes without
                    // whitespace in between.
                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    // Skip until the start Node 
                    while (reader.Read())
                    {
                        // Moves to the Rapid element. If the file has none, the reader reaches the
                        // end and the later loops read nothing.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Rapid")
                        {
                            break;
                        }
                    }
                    // Iterate the REAL expected content
                    while (reader.Read())
                    {
                        // Then moves to the first Edit element after Rapid.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Edit")
                        {
                            break;
                        }

                    }
                    // Stops at the first end element this loop reads itself. The contents of each
                    // Instruction are consumed by the inner loop.
                    while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Instruction")
                            {
                                // If the name is missing and the Instruction has arguments,
                                // ContainsKey(null) throws ArgumentNullException. The catch then
                                // abandons the rest of this file, and instructions already added
                                // stay.
                                string instructionName = reader.GetAttribute("name");
                                List<HiddenRapidArgumentInfo> list = new List<HiddenRapidArgumentInfo>();
                                // Reads until the end element that closes Instruction; an empty
                                // Instruction element has none and holds no arguments.
                                bool isEmpty = reader.IsEmptyElement;
                                // The inner loop stops at the closing Instruction tag, so a nested
                                // element with another name does not end it early.
                                while (!isEmpty && reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Name == "Instruction"))
                                {
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Argument")
                                    {
                                        string argumentName = string.Empty;
                                        {
                                            argumentName = reader.GetAttribute("name");
                                            // Argument elements without a name are ignored.
                                            if (argumentName != null)
                                            {
                                                HiddenRapidArgumentInfo argInfo = new HiddenRapidArgumentInfo();
                                                argInfo.Name = argumentName;
                                                string strShow = reader.GetAttribute("show");
                                                // The show and showeditor attributes default to true
                                                // when absent. Any value other than true or false
                                                // (case-insensitive, surrounding whitespace ignored)
                                                // makes Convert.ToBoolean throw, which abandons the
                                                // rest of the file along with this Instruction's
                                                // list.
                                                argInfo.ShowOptionalArgument = (strShow != null) ? Convert.ToBoolean(strShow) : true;
                                                string strShowEditor = reader.GetAttribute("showeditor");
                                                argInfo.ShowEditor = (strShowEditor != null) ? Convert.ToBoolean(strShowEditor) : true;
                                                // Any explicit showeditor value, even "true", turns
                                                // the feature on. Only
                                                // IsFilePresentInTpuTempDirectory turns it off
                                                // again.
                                                if (strShowEditor != null)
                                                {
                                                    _bIsShowEditor = true;
                                                }
                                                list.Add(argInfo);
                                            }
                                        }
                                    }
                                }
                                // Instructions without named arguments are not stored, and a name
                                // already present keeps its earlier rules.
                                if ((list.Count > 0) && (!(_dictHiddenRapidInstructionInfo.ContainsKey(instructionName))))
                                {
                                    _dictHiddenRapidInstructionInfo.Add(instructionName, list);
                                }
                            }
                            else
                            {
                                // Other children of Edit are skipped together with their content.
                                reader.Skip();
                            }
                        }
                    } // while
                }
                catch (Exception ex)
                {
                    Dcl.ExceptionHelp.HandleException((string)null, "HiddenArgSettingsData", ex);
                }

            }
        }

        /// <summary>
        /// Updates the hashtable with instruction parameters
        /// </summary>
        private static void UpdateInstructionInfo(string instrName)
        {
            try
            {
                // An empty name is never looked up on the controller.
                if (instrName == string.Empty)
                {
                    return;
                }
                DRAVEVIO.Robotics.Dcl.Rapid.InstructionInfo robInstrInfo = null;

                string url = string.Empty;

                // In Tasks
                if (robInstrInfo == null)
                {
                    // Lookup order: the #SYS area of each task, then the task and module path from
                    // GetUrlInfo, then each task directly, then the top level. The first non-null
                    // result ends the search.
                    Tps.Controls.RoutineParameterInfo rtnInfo = new Tps.Controls.RoutineParameterInfo();
                    List<string> tasks = rtnInfo.GetTasks();
                    foreach (string taskname in tasks)
                    {
                        // For example, task "T1" and instruction "Foo" give "RAPID/T1/#SYS/Foo".
                        url = "RAPID/" + taskname + "/#SYS/" + instrName;
                        robInstrInfo = GetInstructionInfo(instrName, url);
                        if (robInstrInfo != null)
                            break;
                    }
                }
                // check in Alp files
                if (robInstrInfo == null)
                {
                    Tps.Controls.RoutineParameterInfo rtnInfo = new Tps.Controls.RoutineParameterInfo();
                    url = rtnInfo.GetUrlInfo(instrName);
                    // GetUrlInfo returns "task/module/" or empty, so the URL becomes, for example,
                    // "RAPID/T1/M1/Foo".
                    if (url != "")
                    {
                        url = "RAPID/" + url + instrName;
                        robInstrInfo = GetInstructionInfo(instrName, url);
                    }
                }
                // check in Modules 
                if (robInstrInfo == null)
                {
                    Tps.Controls.RoutineParameterInfo rtnInfo = new Tps.Controls.RoutineParameterInfo();
                    List<string> tasks = rtnInfo.GetTasks();
                    foreach (string taskname in tasks)
                    {
                        url = "RAPID/" + taskname + "/" + instrName;
                        robInstrInfo = GetInstructionInfo(instrName, url);
                        if (robInstrInfo != null)
                            break;
                    }
                }
                // check in System
                if (robInstrInfo == null)
                {
                    url = "RAPID/" + instrName;
                    robInstrInfo = GetInstructionInfo(instrName, url);
                }
                if (robInstrInfo != null)
                {
                    // Created on the first successful lookup; until then IsHiddenArguments treats
                    // every name as unresolved.
                    if (_dictInstructionParameter == null)
                    {
                        _dictInstructionParameter = new Dictionary<string, DRAVEVIO.Robotics.Dcl.Rapid.InstructionInfo>();
                    }
                    if (!_dictInstructionParameter.Keys.Equals(robInstrInfo.Name))
                    {
                        // IsHiddenArguments calls this method only for names not yet in the
                        // dictionary. The stored key is robInstrInfo.Name, which
                        // GetInstructionInfo sets to instrName.
                        _dictInstructionParameter.Add(robInstrInfo.Name, robInstrInfo);
                    }
                    if (_listInstructionQueried == null)
                    {
                        _listInstructionQueried = new List<string>();
                    }
                    // Here a name is marked as queried only on success; IsHiddenArguments marks it
                    // in every case.
                    if (!_listInstructionQueried.Contains(instrName))
                    {
                        _listInstructionQueried.Add(instrName);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Dcl.ExceptionHelp.HandleException((string)null, "UpdateInstructionInfo", ex);
            }
        }
        /// <summary>
        /// Get sub string
        /// </summary>
        private static string GetSubString(string s, string start, string end)
        {
            try
            {
                // Returns the text between the first start and the next end after it. For example,
                // "PROC P(num a, num b)" with "(" and ")" gives "num a, num b". If end is missing,
                // the negative length makes Substring throw, and null is returned.
                int SubstringStart = s.IndexOf(start) + start.Length;
                int SubstringEnd = s.IndexOf(end, SubstringStart);
                return s.Substring(SubstringStart, SubstringEnd - SubstringStart);
            }
            catch (System.Exception ex)
            {
                Dcl.ExceptionHelp.HandleException((string)null, "GetSubString", ex);
            }
            return null;
        }
        /// <summary>
        /// Gets the user defined Instruction info from Rapid Program
        /// </summary>
        /// <param name="instructionName">Instruction name to query</param>
        /// <returns>Instruction Info containig name of the routine and its parameter</returns> 
        private static DRAVEVIO.Robotics.Dcl.Rapid.InstructionInfo GetInstructionInfoFromRapidProgram(string instructionName)
        {
            DRAVEVIO.Robotics.Dcl.Rapid.InstructionInfo r = null;
            try
            {
                Tps.Controls.RoutineParameterInfo rtnInfo = new Tps.Controls.RoutineParameterInfo();
                // The first declaration line of a routine with this name, or string.Empty when
                // none is found or the query fails.
                string declaration = rtnInfo.GetRoutineParameterInfo(instructionName);
                if (declaration != string.Empty)
                {
                    r = new DRAVEVIO.Robotics.Dcl.Rapid.InstructionInfo();
                    r.Name = instructionName;
                    // Keeps only the parameter list between the parentheses, which is then split
                    // at each comma.
                    declaration = GetSubString(declaration, "(", ")");
                    string[] array = declaration.Split(',');
                    r.Parameters = new DRAVEVIO.Robotics.Dcl.Rapid.InstructionParameter[array.Length];
                    for (int i = 0; i < array.Length; i++)
                    {
                        DRAVEVIO.Robotics.Dcl.Rapid.InstructionParameter par = new DRAVEVIO.Robotics.Dcl.Rapid.InstructionParameter();
                        // The name is the text after the last space, so "num b" gives "b". Every
                        // parameter is marked required.
                        par.Name = array[i].Substring(array[i].LastIndexOf(' ') + 1);
                        par.Required = true;
                        r.Parameters[i] = par;
                    }
                }
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException((string)null, "GetInstructionInfoFromRapidProgram", ex);
            }
            return r;
        }
        /// <summary>
        /// Gets the Instruction info
        /// </summary>
        /// <param name="instructionName"></param>
        /// <returns></returns>
        private static Robotics.Dcl.Rapid.InstructionInfo GetInstructionInfo(string instructionName, string url)
        {
            try
            {
                using (Robotics.Dcl.Rapid.Rapid lRap = new Robotics.Dcl.Rapid.Rapid())
                {
                    Robotics.Dcl.Rapid.SearchPropertiesLimited properties;
                    // Limits the search to instruction symbols under the given URL.
                    Robotics.Dcl.Rapid.SearchPropertiesLimited.ResetSearchProperties(out properties);
                    properties.Types = Robotics.Dcl.Rapid.SymbolType.Instruction;
                    DRAVEVIO.Robotics.Dcl.Rapid.RobSymbolDynamic[] symProps = lRap.SearchSymbolsAndGetProperties(properties, string.Empty, string.Empty, url);
                    Robotics.Dcl.Rapid.InstructionInfo info;

                    info = new Robotics.Dcl.Rapid.InstructionInfo();
                    info.Name = instructionName;
                    info.Parameters = new Robotics.Dcl.Rapid.InstructionParameter[symProps.Length];
                    int j = 0;
                    // Copies the symbols in reverse order. For example, symbols [a, b, c] become
                    // parameters [c, b, a].
                    for (int i = (symProps.Length - 1); i >= 0; i--)
                    {
                        Robotics.Dcl.Rapid.InstructionParameter paramInfo = new Robotics.Dcl.Rapid.InstructionParameter();

                        paramInfo.Name = symProps[i].Name;
                        // Required only when Prop2 equals 1; any other value marks the parameter
                        // optional.
                        paramInfo.Required = ((int)symProps[i].Prop2 == 1);
                        info.Parameters[j++] = paramInfo;
                    }
                    // An empty search result still gives an info object with zero parameters. Only
                    // an exception returns null, so the lookup chain in UpdateInstructionInfo
                    // stops at the first query that does not throw.
                    return info;
                }
            }
            catch (Exception ex)
            {
                Robotics.Dcl.ExceptionHelp.HandleException((string)null, "GetInstructionInfo", ex);
                return null;
            }
        }
        /// <summary>
        /// Gets the argument sequence for the instruction
        /// </summary>
        /// <param name="instructionName">The instruction whose sequrnce is to be fetched</param>
        /// <returns>Hastable with Argument name and datatype as key pair</returns>
        private Dictionary<string, string> GetMandatoryArgumentSequence(string InstrName)
        {
            Dictionary<string, string> ArgumentNameAndTypeAsKeyPair = new Dictionary<string, string>();
            try
            {
                // An instruction that was never resolved throws KeyNotFoundException here; the
                // catch turns that into a null result.
                DRAVEVIO.Robotics.Dcl.Rapid.InstructionInfo robInstrInfo = _dictInstructionParameter[InstrName];
                foreach (DRAVEVIO.Robotics.Dcl.Rapid.InstructionParameter param in robInstrInfo.Parameters)
                {
                    if (param.Required)
                    {
                        // Keeps only required parameters, with the name as key and the data type
                        // as value. Two required parameters with the same name make Add throw, and
                        // the whole result becomes null.
                        ArgumentNameAndTypeAsKeyPair.Add(param.Name, param.DataType);
                    }
                }
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException((string)null, "GetMandatoryArgumentSequence", ex);
                return null;
            }
            return ArgumentNameAndTypeAsKeyPair;
        }

        /// <summary>
        /// Function to check whether the instruction or argument should be hidden or not
        /// </summary>
        /// <param name="instructionName">Instruction Name to check for hidden arguments</param>
        /// <returns>true on Hidden arguments else false</returns>
        public bool IsHiddenArguments(string instructionName)
        {
            try
            {
                if (string.IsNullOrEmpty(instructionName))
                {
                    return false;
                }
                // Cleared first, so a negative answer leaves no earlier instruction for
                // IsArgumentHidden and GetMandatoryArgName.
                _instructionName = string.Empty;
                // Only instructions that have loaded rules are looked up on the controller.
                if ((_dictHiddenRapidInstructionInfo != null) && (_dictHiddenRapidInstructionInfo.ContainsKey(instructionName)))
                {
                    if (_listInstructionQueried == null)
                    {
                        _listInstructionQueried = new List<string>();
                    }
                    // The controller is asked at most once per name. The lookup is skipped when
                    // the name is already listed as queried or already resolved.
                    if (!_listInstructionQueried.Contains(instructionName))
                    {
                        if (_dictInstructionParameter == null)
                        {
                            UpdateInstructionInfo(instructionName);
                        }
                        else
                        {
                            if (!_dictInstructionParameter.ContainsKey(instructionName))
                            {
                                UpdateInstructionInfo(instructionName);
                            }
                        }
                    }
                    // The name is listed even after a failed lookup, so later calls answer false
                    // without asking the controller again.
                    if (!_listInstructionQueried.Contains(instructionName))
                    {
                        _listInstructionQueried.Add(instructionName);
                    }
                    // True only when rules exist and the parameter list was resolved. For example,
                    // a name with rules but no controller result returns false.
                    if ((_dictInstructionParameter != null) && (_dictInstructionParameter.ContainsKey(instructionName)))
                    {
                        _instructionName = instructionName;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "IsHiddenArguments", ex);
            }
            return false;
        }

        /// <summary>
        /// Update the Argument properties means the length and number of code in which
        /// argument it self is present
        /// </summary>
        /// <param name="ArgumentName"></param>
        /// <param name="ap"></param>
        public void UpdateArgumentProperty(string ArgumentName, ArgumentProperty ap)
        {
            if (_dictArgProperty == null)
            {
                _dictArgProperty = new Dictionary<string, ArgumentProperty>();
            }
            // Each argument name may be added only once per instance; a repeat makes
            // Dictionary.Add throw ArgumentException, which is not caught here.
            _dictArgProperty.Add(ArgumentName, ap);
        }
        /// <summary>
        /// Function to check whether argument is hidden or not
        /// </summary>
        /// <param name="ArgumentName">The Argument Name to check</param>
        /// <returns>TRUE if the argument is hidden else false</returns>
        public bool IsArgumentHidden(string ArgumentName)
        {
            try
            {
                // Needs a current instruction from IsHiddenArguments or SetInstructionName.
                if (_instructionName == string.Empty)
                {
                    return false;
                }
                // A current instruction without loaded rules throws here, and the catch makes the
                // answer false.
                List<HiddenRapidArgumentInfo> hArgs = _dictHiddenRapidInstructionInfo[_instructionName];
                Dictionary<string, HiddenRapidArgumentInfo> hashArgumentNameAndHiddenStatus = new Dictionary<string, HiddenRapidArgumentInfo>();
                foreach (HiddenRapidArgumentInfo argInfo in hArgs)
                {
                    // Two arguments with the same name in one Instruction make Add throw, so the
                    // answer becomes false.
                    hashArgumentNameAndHiddenStatus.Add(argInfo.Name, argInfo);
                }
                // Hidden means listed for the instruction with showeditor false. Arguments that
                // are not listed count as shown.
                if ((hashArgumentNameAndHiddenStatus.ContainsKey(ArgumentName)) && (!hashArgumentNameAndHiddenStatus[ArgumentName].ShowEditor))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "IsHiddenArguments", ex);
            }
            return false;
        }
        /// <summary>
        /// Gets the argument name of the instruction based upon the index in the mandatory arguments
        /// Example Say SetDI instruction's mandatory arguments are
        /// DOSignal, DIValue and optional are MaxTime, TPLabel
        /// Then if index is '1' then the argument returned will be "DIValue"
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string GetMandatoryArgName(int index)
        {
            try
            {
                // An unresolved instruction, or an index that is negative or past the number of
                // required arguments, returns null through the catch.
                Dictionary<string, string> hashArgumentNameAndType = GetMandatoryArgumentSequence(_instructionName);
                ArrayList arrArgumentName = new ArrayList(hashArgumentNameAndType.Keys);
                return arrArgumentName[index].ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Sets the instruction name to perform operations
        /// </summary>
        /// <param name="instructionName"></param>
        public void SetInstructionName(string instructionName)
        {
            // Unlike IsHiddenArguments, this does not check that rules or parameters exist for the
            // name.
            _instructionName = instructionName;
        }
        /// <summary>
        /// Gets the toal number of characters deleted in the code area which
        /// corresponds to the hidden arguments
        /// </summary>
        /// <returns></returns>
        public int GetTotalDeletedLength()
        {
            // Adds the Length of every hidden argument. For example, hidden lengths 5 and 3 plus a
            // shown one of 4 give 8.
            int iCount = 0;
            foreach (KeyValuePair<string, ArgumentProperty> pair in _dictArgProperty)
            {
                if (pair.Value.Hidden)
                {
                    iCount += pair.Value.Length;
                }
            }
            return iCount;
        }

        /// <summary>
        /// Gets whether the multiline selection is requried and the corresponding argument number
        /// </summary>
        /// <param name="ArgNbr"></param>
        /// <returns></returns>
        public bool IsMultilineAdjustRequired(ref int ArgNbr)
        {
            // Returns true with the number of the first shown argument whose number is not 0, as
            // long as every entry before it is hidden. A shown entry numbered 0, or no shown entry
            // at all, gives false. For example, [0 hidden, 1 hidden, 2 shown] gives true with
            // ArgNbr 2.
            foreach (KeyValuePair<string, ArgumentProperty> pair in _dictArgProperty)
            {
                if (pair.Value.ArgumentNr == 0)
                {
                    if (pair.Value.Hidden)
                        continue;
                    else
                        return false;
                }
                if (!pair.Value.Hidden)
                {
                    // ArgNbr stays unchanged whenever the method returns false.
                    ArgNbr = pair.Value.ArgumentNr;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adjusts the column number of the selection or mous pointer in the line based upon deleted
        /// characters for correct highlight
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public int AdjustColumnSub(int col)
        {
            int sub = 0;
            foreach (KeyValuePair<string, ArgumentProperty> pair in _dictArgProperty)
            {
                // Only hidden arguments that end strictly before col are subtracted. For example,
                // a hidden argument at column 10 with length 5 ends at 15, so col 20 subtracts 5
                // and col 15 subtracts nothing.
                int ArgEndPos = pair.Value.StartColumn + pair.Value.Length;
                if (col > ArgEndPos)
                {
                    if (pair.Value.Hidden)
                    {
                        sub += pair.Value.Length;
                    }
                }
            }
            return sub;
        }
        /// <summary>
        /// Adjust the current highlighted column position if requried
        /// that is called if the previously deleted argument needs to adjusted
        /// to display properly while arrow key handling
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public int AdjustColumnAdd(int col)
        {
            int add = 0;
            foreach (KeyValuePair<string, ArgumentProperty> pair in _dictArgProperty)
            {
                // The end column is used only when the argument is shown.
                int ArgEndPos = pair.Value.StartColumn + pair.Value.Length;
                // col moves right as hidden arguments are passed, so each later argument is
                // compared with the shifted column. For example, a hidden argument at 5 with
                // length 4 and col 10 give add 4 and col 14. A shown argument at 12 with length 6
                // then contains 14 and stops the scan, returning 4.
                if (col > pair.Value.StartColumn)
                {
                    if (pair.Value.Hidden)
                    {
                        add += pair.Value.Length;
                        col += pair.Value.Length;
                    }
                        // If we have reached outside the argument then break the for loop
                    else if (col < ArgEndPos)
                    {
                        break;
                    }
                }
            }
            return add;
        }
    }
    /// <summary>
    /// The rules for one argument as read by ReadXML.
    /// </summary>
    class HiddenRapidArgumentInfo
    {
        public string Name;
        /// <summary>
        /// Taken from the show attribute; true when the attribute is absent.
        /// </summary>
        public bool ShowOptionalArgument;
        /// <summary>
        /// Taken from the showeditor attribute. False makes IsArgumentHidden report the argument as
        /// hidden.
        /// </summary>
        public bool ShowEditor;
    }
    /// <summary>
    /// Column data of one argument in the displayed line, recorded through UpdateArgumentProperty.
    /// </summary>
    class ArgumentProperty
    {
        public int ArgumentNr; //Nbr of argument starting with 1, works for Multi/singelselect
        /// <summary>
        /// GetTotalDeletedLength and the AdjustColumn methods count only arguments with this flag
        /// set.
        /// </summary>
        public bool Hidden;
        public int Length;
        /// <summary>
        /// Together with Length it gives the end column, StartColumn + Length, that AdjustColumnSub
        /// and AdjustColumnAdd compare against.
        /// </summary>
        public int StartColumn;
    }
}
