/*
 * Implements a small stack virtual machine that runs a list of instruction objects over a
 * 128-float RAM, in which a heap grows up from address 0 and a value stack grows down from the
 * top. Initialize must run first: it builds the opcode maps that every instruction constructor and
 * Load need, and it clears RAM and the tables. A program is then built with AsmPush or read with
 * Load, and run whole with Run or one instruction at a time with Step. CALL instructions go
 * through Call, which looks in a static, shared table of plugin methods first and then falls back
 * to the built-in output and input functions. Arguments pass between the running program and these
 * functions as (value, addressing mode) pairs on the RAM stack.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.Reflection;

using Microsoft.VisualBasic;
using Microsoft.CSharp;

namespace Twiggery
{
	#region TVM(Twig Virtual Machine)
	///	<summary>
	///	Twig Virtual Machine, a stack machine running the twig asm instructions
	/// </summary>
	///	<example>
	/// Building a intance of TVM
	///		TVM instance = new TVM();
	///		instance.Initialize();
	///	</example>
	public class TVM
	{
		#region TVM.AddressingMode
		///	<summary>	Addressing Mode of NIL, for expression returning nothing	</summary>
		public const int AM_NIL = 0x0;
		///	<summary>	Addressing Mode denotes RAM, [i]	</summary>
		public const int AM_RAM = 0x1;
		///	<summary>	Addressing Mode denotes STACK	</summary>
		public const int AM_STK = 0x2;
		///	<summary>	Addressing Mode denotes Immediate Number	</summary>
		public const int AM_IMD	= 0x4;
	
		///	<summary>	Addressing Mode denotes String	</summary>
		public const int AM_STR = 0x8;
		#endregion
	
		#region TVM.Instance
		///	<summary>	RAM size for TVM to run on	</summary>
		public const int MEMORY_SIZE = 128;
	
		///	<summary>	Pointer of RAM to current heap top, also the bottom of stack	</summary>
		private int heapPointer = -1;
		///	<summary>	Default string table size	</summary>
		private const int STRING_TABLE_SIZE = 64;
		///	<summary>	Default function table size	</summary>
		private const int FUNCTION_TABLE_SIZE = 64;
		#endregion
	
		#region TVM.Plugin
		/// <summary>
		/// Maps a method name to a static method loaded from a plugin assembly. It is shared by
		/// every TVM instance and is created only by ClearPlugins, so ClearPlugins must have run
		/// before any plugin load or any Call.
		/// </summary>
		protected static Dictionary<string, MethodInfo> pluginFunctions;
		#endregion
	
		#region RemoteFunctionRegistedEvent
		///	<summary>	Invoked when ever calling LoadFunction() to add a script function into twig
		/// plugin results a function loaded from a remote MISL		</summary>
		public event RemoteFunctionRegistedHandler RemoteFunctionRegisted;
	
		///	<summary>	Raises RemoteFunctionRegisted
		///	</summary>
		protected void OnRemoteFunctionRegisted(RemoteFunctionRegistedArgs args)
		{
			if (null != RemoteFunctionRegisted)
				RemoteFunctionRegisted(this, args);
		}
		#endregion
	
	
		#region Interfaces to Call twig-built-in Functions
		///	<summary>	Carry a Call between tvm and the external MISL 
		///	</summary>
		/// <remarks>
		/// if (functionName is output or input) use build-in function
		/// else use TWIG_FUNCTION_TABLE, call JumpTable
		/// </remarks>
		public virtual void Call(string functionName, int argCount)
		{
			// Plugins are checked before the built-in names, so a plugin method named output or
			// input replaces the built-in one.
			if (callPluginFunction(this, functionName, argCount)) return;
	
			// Each built-in consumes its own arguments from the RAM stack, so argCount must match
			// the pairs that ARG pushed.
			if( functionName == "output" )
				this.output(argCount);
			else if ( functionName == "input" )
				this.input(argCount);
			else
				throw new ScriptException("Unknown function call named: " + functionName);
		}
	
		///	<summary>	default build-in twig function output, msgbox of print for children
		///	</summary>
		protected virtual void output(int argCount)
		{
			string argument = String.Empty;
			// Arguments are popped newest first, so prepending rebuilds push order: with "a"
			// pushed and then "b", the pops give "b" and then "ab".
			for (int i = 0; i < argCount; i++)
				argument = this.PopArgumentAsString() + argument;
			ScriptCommon.Msg(argument, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}
	
		///	<summary>	default build-in twig function input, inputbox of get for children
		///	</summary>
		protected virtual void input(int argCount)
		{
			// letParent makes sure the prompt and title are popped only on the first pass, even
			// when an invalid entry makes the loop ask again.
			bool letParent = false;
			float retVal = 0;
			bool parsed = false;
			while (!parsed)
			{
				string prmt = "Please input a number";
				string title = "Input";
				// With three or more arguments, the top pair is read as the prompt text and the
				// next as the window title. The remaining pair is the return destination that
				// ReturnArgument pops.
				if (!letParent && 3 <= argCount)
				{
					letParent = true;
					prmt = PopArgumentAsString();
					title = PopArgumentAsString();
				}
				// The dialog opens with "0" already filled in. Any text that float.TryParse
				// rejects shows a warning and asks again.
				string val = Microsoft.VisualBasic.Interaction.InputBox(
					prmt, title, "0");
				if(!(parsed = float.TryParse(val, out retVal)))
					ScriptCommon.Msg("Invalid number", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			// Writes the parsed number to the RAM cell named by the next argument pair, which must
			// use AM_RAM.
			ReturnArgument(retVal);
		}
		#endregion
	
		#region Instruction Method of TVM
		/// <summary>Dump this instance into a file</summary>
		/// <param name="fileName">The file name.</param>
		public void Dump(string fileName)
		{
			FileStream fs = null;
			// FileMode.Truncate needs an existing file, so a missing file is created and closed
			// first.
			if (!File.Exists(fileName))
			{
				fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write);
				fs.Close();
			}
			fs = new FileStream(fileName, FileMode.Truncate, FileAccess.Write);
			BinaryWriter writer = new BinaryWriter(fs);

			// Each table entry is written as an Int32 byte length followed by its UTF-8 bytes. The
			// table sizes are not written, so Load only reads the file back correctly into a TVM
			// with the same table sizes.
			for (int i = 0; i < functionCallTable.Length; ++i)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(functionCallTable[i]);
				int length = bytes.Length;
				writer.Write(length);
				writer.Write(bytes);
			}

			for (int i = 0; i < stringTable.Length; ++i)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(stringTable[i]);
				int length = bytes.Length;
				writer.Write(length);
				writer.Write(bytes);
			}

			// After the instruction count, every instruction takes 9 bytes: an opcode byte and two
			// 32-bit floats.
			writer.Write(asmStack.Count);
			for (int i = 0; i < asmStack.Count; ++i)
			{
				writer.Write(asmStack[i].Opcode);

				// Instructions with fewer operands are padded with zeros, so every record has the
				// same size. For example, HLT is written as its opcode followed by 0 and 0.
				if ( null == asmStack[i].Operand || 0 == asmStack[i].Operand.Length )
				{
					writer.Write((float)0);
					writer.Write((float)0);
				}
				else
				{
					if ( 1 <= asmStack[i].Operand.Length )
						writer.Write(asmStack[i].Operand[0]);
					else
						writer.Write((float)0);
					if ( 2 == asmStack[i].Operand.Length )
						writer.Write(asmStack[i].Operand[1]);
					else
						writer.Write((float)0);
				}
			}

			writer.Close();
			fs.Close();
		}
	
		/// <summary>Load asm from a file</summary>
		/// <param name="fileName">The file name.</param>
		public void Load(string fileName)
		{
			FileStream fs = null;
			// Needs Asm.Initialize, through Initialize, to have run first, because opcodes are
			// resolved through Asm.BYTE_TYPE.
			fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
			BinaryReader reader = new BinaryReader(fs);
			// The file is closed even when a corrupt or mismatched file throws part way.
			try
			{
				int i;
	
				// Reads exactly as many strings as each current table holds and overwrites the
				// entries in place.
				for( i = 0; i < this.functionCallTable.Length; ++i)
				{
					this.functionCallTable[i] = readTableString(reader);
				}
	
				for (i = 0; i < this.stringTable.Length; ++i)
				{
					this.stringTable[i] = readTableString(reader);
				}
			
				int stackCount = reader.ReadInt32();
				// The existing program is replaced and not appended to.
				this.asmStack.Clear();
				for (i = 0; i < stackCount; ++i)
				{
					byte opcode = reader.ReadByte();
					float operand1 = reader.ReadSingle();
					float operand2 = reader.ReadSingle();
	
					Type type;
					// An opcode missing from the map stops the load with a ScriptException.
					// Instructions already read remain in asmStack.
					if (!Asm.BYTE_TYPE.TryGetValue(opcode, out type))
						throw new ScriptException("Unknown TASM opcode " + opcode.ToString());
					TVM.Asm asm = (TVM.Asm)Activator.CreateInstance(type);
					// Both operands are always read from the file, but only as many as the
					// instruction's own operand array holds are kept. The padding zeros are
					// dropped.
					if (null != asm.Operand && 1 <= asm.Operand.Length)
						asm.Operand[0] = operand1;
					if (null != asm.Operand && 2 <= asm.Operand.Length)
						asm.Operand[1] = operand2;
	
					this.asmStack.Add(asm);
				}
			}
			finally
			{
				reader.Close();
				fs.Close();
			}
		}

		private static string readTableString(BinaryReader reader)
		{
			int length = reader.ReadInt32();
			Stream stream = reader.BaseStream;
			// Checks the stored length against the bytes left in the stream before allocating, so
			// a damaged length fails early. For example, if 10 bytes remain and the length is
			// 4000, it throws.
			if (length < 0 || length > stream.Length - stream.Position)
				throw new ScriptException("Invalid string length " + length.ToString() + " in asm file");
			byte[] bytes = reader.ReadBytes(length);
			return Encoding.UTF8.GetString(bytes);
		}
	
		/// <summary>Clean all the loaded plugins
		/// </summary>
		public static void ClearPlugins()
		{
			// Also serves as the one place where the shared plugin dictionary is created.
			if (null == pluginFunctions)
				pluginFunctions = new Dictionary<string, MethodInfo>();

			pluginFunctions.Clear();
		}
	
		/// <summary>Load plugins from specified folder
		/// </summary>
		/// <param name="folder">The folder.
		/// </param>
		/// <param name="_instance">The tvm instance. For plugins can bind their events to it
		/// </param>
		public static void LoadPlugins(string folder, TVM _instance)
		{
			DirectoryInfo di = new DirectoryInfo(folder);
			if (!di.Exists)
				throw new ScriptException("Plugin folder " + folder + " does not exists");
			// The files are loaded in this order: compiled DLLs, then C# sources, then VB sources.
			// A later method with the same name overwrites an earlier one.
			FileInfo[] dllFileList = di.GetFiles("*.dll");
			FileInfo[] csFileList = di.GetFiles("*.cs");
			FileInfo[] vbFileList = di.GetFiles("*.vb");
			
			// The counter below runs from 0 to the total minus one, so this value equals the last
			// index passed to SetLoading.
			int fileNum = dllFileList.Length + csFileList.Length + vbFileList.Length - 1;
			int counter = 0;			
			FormLoadingPlugins flp = new FormLoadingPlugins(fileNum);

			flp.Show();
			foreach (FileInfo file in dllFileList)
			{
				flp.SetLoading(file.Name, counter++);
				loadPlugin(file.FullName, "dll", _instance);
			}
			foreach (FileInfo file in csFileList)
			{
				flp.SetLoading(file.Name, counter++);
				loadPlugin(file.FullName, "cs", _instance);
			}
			foreach (FileInfo file in vbFileList)
			{
				flp.SetLoading(file.Name, counter++);
				loadPlugin(file.FullName, "vb", _instance);
			}
			flp.Close();
			flp.Dispose();
			flp = null;
		}
	
		///	<summary>	load a plugin
		/// </summary>
		/// <param name="path">the absolute path</param>
		/// <param name="_instance">the instance of tvm that will bind plugins to</param>
		/// <remarks>available plugin types:
		/// DLL type with interface defined or a plain one,
		/// C# or VB sourcecode type 
		/// </remarks>
		protected static void loadPlugin(string path, string type, TVM _instance)
		{
			// Every failure for one file, including compile errors, is caught below and shown in a
			// message box, so the remaining files still load.
			try
			{
				Assembly ass = null;
				switch (type)
				{
					default:
						throw new ScriptException("Unknown plugin type " + type);
					case "dll":
						// Loads the file in place, without any compiling step.
						ass = Assembly.LoadFile(path);
						break;
					case "cs":
					case "vb":
						#region Compile Temp Process
						FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
						StreamReader sr = new StreamReader(fs);
						string source = sr.ReadToEnd();
						sr.Close();
						fs.Close();
						// The source is compiled in memory against a fixed reference list. Plugin
						// code can only use the assemblies listed below.
						CodeDomProvider codeProvider = "vb" == type ? (CodeDomProvider)new VBCodeProvider() : new CSharpCodeProvider();
	
						CompilerParameters csc_parameters = new CompilerParameters();
						//  obtain .NET installation directory and assign complete path ref to mscorlib.dll.         
						csc_parameters.ReferencedAssemblies.Add(Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "mscorlib.dll"));
						csc_parameters.ReferencedAssemblies.Add("System.dll");
						csc_parameters.ReferencedAssemblies.Add("System.Data.dll");
						csc_parameters.ReferencedAssemblies.Add("System.Deployment.dll");
						csc_parameters.ReferencedAssemblies.Add("System.Drawing.dll");
						csc_parameters.ReferencedAssemblies.Add("System.Xml.dll");
						csc_parameters.ReferencedAssemblies.Add("System.Windows.Forms.dll");
	
						csc_parameters.GenerateExecutable = false;
						csc_parameters.GenerateInMemory = true;
	
						CompilerResults csc_results = codeProvider.CompileAssemblyFromSource(csc_parameters, new string[] { source });
						StringBuilder sb = new StringBuilder("Output:\n");
						foreach (string output in csc_results.Output)
							sb.Append(output + "\n");
						sb.Append("\nErrors:\n");
						bool errored = false;
						// Any entry in the Errors collection counts as a failure. The whole
						// compiler text is then thrown and reported by the catch below.
						foreach (CompilerError err in csc_results.Errors)
						{
							errored = true;
							sb.Append(err.ErrorText + "\n");
						}
						if (errored)
							throw new ScriptException(sb.ToString());
						ass = csc_results.CompiledAssembly;
						#endregion
						break;
				}
	
				loadPlugin(ass, _instance);
			}
			catch (Exception e)
			{
				// The inner exception's message is shown when there is one, because it names the
				// underlying failure.
				string msg = e.InnerException != null ? e.InnerException.Message : e.Message;
				ScriptCommon.Msg(msg, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

		}
	
		/// <summary>Register the static methods of the exported types of an assembly
		/// as twig plugins
		/// </summary>
		/// <param name="assembly">The assembly.
		/// </param>
		/// <param name="_instance">The tvm instance.
		/// </param>
		protected static void loadPlugin(Assembly assembly, TVM _instance)
		{
	
			// Only exported types are searched, so methods on non-public types are never
			// registered.
			Type[] types = assembly.GetExportedTypes();
			foreach (Type t in types)
			{
				// Both public and non-public static methods are taken. IsPublic later decides
				// whether callPluginFunction writes values back to the program.
				MethodInfo[] mis = t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				foreach (MethodInfo mi in mis)
				{
					loadFunction(mi);
					// One event is raised per registered method. It carries the method name, the
					// assembly's full name and whether the method is public.
					_instance.OnRemoteFunctionRegisted(new RemoteFunctionRegistedArgs(mi.Name, assembly.GetName().ToString() , mi.IsPublic));
				}
			}
		}
	
		/// <summary>Register <code>mi</code> as a plugin and make it 
		/// available in other scripts by calling <code>TVM.Call</code>
		/// </summary>
		/// <param name="mi">a MethodInfo containing method info of this loaded method
		/// </param>
		protected static void loadFunction(MethodInfo mi)
		{
			string name = mi.Name;
			// The indexer replaces any earlier method with the same name. Overloads therefore keep
			// only the last one seen.
			pluginFunctions[name] = mi;
		}
	
	
		///	<summary>	Make a Call with plugins loaded
		/// </summary>
		/// <param name="tvm"><code>this</code></param>
		/// <param name="function">function name</param>
		/// <param name="argCount">arguments pushed on stack and passed to MISL</param>
		protected static bool callPluginFunction(TVM tvm, string function, int argCount)
		{
			// Returns false so that Call can try the built-in functions.
			if (!pluginFunctions.ContainsKey(function))
				return false;
			
			MethodInfo mi = pluginFunctions[function];

			// For a public method, one argument pair is left on the stack. It is the return
			// destination, which ReturnArgument pops after the call.
			if (false != mi.IsPublic && 0 != argCount) argCount--;

			List<Object> arguments = new List<Object>();
			// Each argument is read as a number first. If that throws, PopArgument has already
			// pushed the pair back, so it can be read again as a string.
			for (int i = 0; i < argCount; ++i)
			{
				try
				{
					float retValue	= tvm.PopArgument();
					arguments.Add(retValue);
				}
				catch
				{
					string retValue	= tvm.PopArgumentAsString();
					arguments.Add(retValue);
				}
			}
			// The method is invoked statically and gets the whole List<object> as its only
			// parameter. The arguments are in pop order, newest first.
			mi.Invoke(null, new object[] { arguments });
			// Every element left in the list is unboxed as a float and written out by its own
			// ReturnArgument, which consumes one destination pair each. For example, a call with
			// argCount 3 passes two arguments and writes one returned value.
			if (mi.IsPublic) 
				for( int i = 0; i < arguments.Count; ++i)
				{
					float retValue = (float)arguments[i];
					tvm.ReturnArgument(retValue);
				}
			arguments.Clear();

			return true;
		}
		#endregion

	
		#region Memory Access TVM Methods
		/// <summary>
		/// Packs the first mode into the high 16 bits and the second into the low 16 bits. For
		/// example, AM_RAM and AM_STK give 0x10002.
		/// </summary>
		public static int CombineAddressingMode(int am1, int am2)
		{
			return  (am1 << 16) | (am2);
		}
		/// <summary>
		/// Index 1 returns the high half and index 0 the low half: 0x10002 gives 1 and 2.
		/// </summary>
		public static int DepartAddressingMode(int am, int index)
		{
			return (am >> index * 16) & 0xFFFF;
		}
		/// <summary>
		/// Heap cells are 0 through heapPointer. Stack cells are sp through MEMORY_SIZE - 1.
		/// </summary>
		private float[] ram;
		public float[] RAM
		{
			get { return this.ram; }
		}

		/// <summary>	current running instruction and address mode
		/// </summary>
		private int ip = 0;
		public int IP
		{
			get { return ip; }
			set { ip = value; }
		}
		/// <summary>
		/// am holds the combined value set by the last LAM, while am1 and am2 hold its two halves,
		/// which every following instruction uses until the next LAM.
		/// </summary>
		private int am;
		public int AM
		{
			get { return am; }
			set { am = value; }
		}
		private int am1;
		private int am2;
		
		/// <summary>
		/// 栈指针 Stack pointer. 总是指向栈顶（要注意的是栈顶是先进后出, FILO的）,
		/// 从高地址向低地址增长, 页就是先增长后push地址
		/// </summary>
		/// <value>The sp.</value>
		private int sp = -1;
		public int SP
		{
			get { return sp; }
			set { sp = value; }
		}
		/// <summary>
		/// The heap covers addresses 0 to size - 1, and size 0 leaves no heap at all. The current
		/// stack is not checked against the new bound.
		/// </summary>
		public void RamHeapMalloc(int size)
		{
			if (size < 0 || size > TVM.MEMORY_SIZE)
				throw new ScriptException("Invalid mallocing heap size");
			heapPointer = size - 1;
		}

		public void RamStackPush(float val)
		{
			// The stack may not grow into the heap. For example, with heapPointer 9, a push at sp
			// 11 writes ram[10], and the next push throws.
			if (sp - 1 <= heapPointer)
				throw new ScriptException("Memory overflow, more variables than stack size");
			ram[--sp] = val;
		}

		public float RamStackPop()
		{
			// sp equals MEMORY_SIZE when the stack is empty, so a pop at that point throws.
			if (sp > MEMORY_SIZE - 1)
				throw new ScriptException("Memory overflow, stack poping on an empty one");
			return ram[sp++];
		}

		public void RamStackClear()
		{
			sp = MEMORY_SIZE;
		}

		/// <summary>
		/// For example, sp 125 gives a size of 3.
		/// </summary>
		public int RamStackSize { get { return MEMORY_SIZE - sp; } }

		public bool RamStackEmpty { get { return MEMORY_SIZE == sp; } }
	
		/// <summary>
		/// Takes any absolute address from 0 to 127 and does not check whether it lies in the heap
		/// or the stack.
		/// </summary>
		public float GetRamHeapStackUnit(int offset)
		{
			if (offset < 0 || offset >= MEMORY_SIZE)
				throw new ScriptException("Memory address " + offset.ToString() + " out of RAM space");
			return ram[offset];
		}

		public void SetRamHeapStackUnit(int offset, float value)
		{
			if (offset < 0 || offset >= MEMORY_SIZE)
				throw new ScriptException("Memory address " + offset.ToString() + " out of RAM space");
			ram[offset] = value;
		}
		#endregion
	
		#region Asm-Stack Operation Methods
		///	<summary>	The stack Instruction Pointer will store to.
		/// </summary>
		private List<Asm> asmStack;
		public int AsmCount
		{
			get { return asmStack.Count; }
		}
		public void AsmPush(Asm asm)
		{
			asmStack.Add(asm);
		}
		public bool AsmEmpty
		{
			get { return 0 == asmStack.Count; }
		}
		public void AsmClear()
		{
			asmStack.Clear();
		}
		/// <summary>
		/// The index is passed straight to the list, so an out-of-range index throws the list's own
		/// exception and not a ScriptException.
		/// </summary>
		public Asm this[int index]
		{
			get { return asmStack[index]; }
		}
		#endregion
	
		#region TWIG GLOBAL VAR, Twig String Table, Function Table
		private string[] stringTable;
		public string[] StringTable
		{
			get { return stringTable; }
		}

		private string[] functionCallTable;
		public string[] FunctionCallTable
		{
			get { return functionCallTable; }
		}
		#endregion

		#region TVM constructors
		///	<summary>Default constructor for TVM, with string table and function table initialize to 64
		///	</summary>
		public TVM()
		{
			this.CommonConstructor(STRING_TABLE_SIZE, FUNCTION_TABLE_SIZE);
		}

		///	<summary>Create a TVM instance with instructed string table size and function table size
		///	</summary>
		public TVM(int _stringTableSize, int _functionTableSize)
		{
			this.CommonConstructor(_stringTableSize, _functionTableSize);
		}

		/// <summary>
		/// The table entries stay null until Initialize fills them with empty strings.
		/// </summary>
		private void CommonConstructor(int _stringTableSize, int _functionTableSize)
		{
			asmStack = new List<Asm>();
			this.ram = new float[MEMORY_SIZE];
			this.stringTable = new string[_stringTableSize];
			this.functionCallTable = new string[_functionTableSize];
		}
		#endregion
		
		#region Execution Interfaces
		/// <summary>
		/// Resets the whole machine: the opcode maps, the program, registers, RAM and both tables.
		/// Anything already loaded is lost, so Load or AsmPush must come after it.
		/// </summary>
		public void Initialize()
		{
			// Rebuilds the static opcode maps for every instance, so this must run before any
			// instruction is constructed.
			Asm.Initialize();

			this.AsmClear();
						
			this.ip = 0;
			this.am = TVM.CombineAddressingMode(TVM.AM_NIL, TVM.AM_NIL);
			sp = MEMORY_SIZE;
			heapPointer = -1;
			
			for(int i = 0; i < MEMORY_SIZE; i++) ram[i] = 0;
			for (int i = 0; i < stringTable.Length; ++i) stringTable[i] = String.Empty;
			for (int i = 0; i < functionCallTable.Length; ++i) functionCallTable[i] = String.Empty;
		}

		private bool stepping = false;
		public bool Stepping { get { return stepping; } }
		
		///	<summary>	real operand of <code>value</code> to add with <code>addMode</code>
		/// </summary>
		/// <param name="addMode">addressing mode</param>
		/// <param name="value">value[i] as address in RAM if addMode is AM_RAM </param>
		private float getRealOperand(int addMode, float value)
		{
			// The MinValue start value is never returned, because every branch either assigns or
			// throws.
			float ret = float.MinValue;
			switch (addMode)
			{
				case AM_RAM:
					// The float address is truncated to an int before the bounds check.
					ret = GetRamHeapStackUnit((int)value);
					break;
				// A stack operand ignores value and takes the current top of the stack.
				case AM_STK:
					ret = RamStackPop();
					break;
				case AM_IMD:
					ret = value;
					break;
				// AM_NIL and AM_STR are not valid here. Strings are resolved only in
				// PopArgumentAsString.
				default:
					throw new ScriptException("Invalid addressing mode");
			}
			return ret;
		}
	
		///	<summary>	swap operands
		/// </summary>
		private void swapOperand(ref float a, ref float b)
		{
			float t = a;
			a = b;
			b = t;
		}

		/// <summary>Called from with Twig's MISL to fetch plain operand from high layer
		/// </summary>
		/// <remarks>
		/// Prestered layer: MISL -> High layer -> MIDL -> Low layer.
		/// The MISL left arguments and addmode on the low layer stack in {arg1, arg1mode, arg2, arg2mode} order
		/// which are both type of float. The arg1mode determines the meaning of arg1.
		/// The arguments seems is popped in reverse order from the argument-push order.
		/// </remarks>
        /// <returns></returns>
		public float PopArgument()
		{
			// ARG pushes its second operand and then its first, so the mode is on top and is
			// popped before the value.
			float argumentAddMode = RamStackPop();
			float argument = RamStackPop();
	
			float retValue = 0;
			try
			{
				retValue = getRealOperand((int)argumentAddMode, argument);
			}
			catch (Exception e)
			{
				// Pushes the pair back in its original order before rethrowing, so a caller such
				// as callPluginFunction can read it again another way.
				RamStackPush(argument);
				RamStackPush(argumentAddMode);
				throw e;
			}
			return retValue;
		}
        /// <summary>
        /// Consumes one argument pair. Numbers are turned into text with ToString, and AM_STR
        /// values are treated as indexes into the string table.
        /// </summary>
        public string PopArgumentAsString()
        {
            float argumentAddMode = RamStackPop();
            float argument = RamStackPop();            

            string retValue = null;

            if (TVM.AM_STR != argumentAddMode)
                retValue = getRealOperand((int)argumentAddMode, argument).ToString();
            else
            {
                int index = (int)argument;
                if (index < 0 || index >= stringTable.Length)
                    throw new ScriptException("String table index " + index.ToString() + " out of range");
                retValue = stringTable[index];
            }
            
            return retValue;
        }

		///	<summary>	Make a returning to high layer with return argument received on layer stack
		/// </summary>
		/// <remarks>From plain operand to arguments and addmode with it. </remarks>
		public void ReturnArgument(float value)
		{
			// The destination must be an AM_RAM pair. Any other mode throws, with the pair already
			// popped.
			float destAddMode = RamStackPop();
			float dest = RamStackPop();
	
			if ((int)destAddMode != AM_RAM)
				throw new ScriptException("Invalid argument addressing mode");
			SetRamHeapStackUnit((int)dest, value);
		}
	
		///	<summary>	Interpret the instruction at address <code>ip</code>
		/// </summary>
		/// <returns><code>false</code> if we hit HLT, <code>true</code> if we shall continue
		/// the execution<br></br>
		/// <code>ScriptException</code> if we meet some unsolvable problem when running this script</returns>
		protected bool excuteAsm()
		{
			// Running past the last instruction without reaching HLT ends here with a
			// ScriptException.
			if (ip < 0 || ip >= asmStack.Count)
				throw new ScriptException("Instruction pointer overflow, target number " + ip.ToString() + " out of instruction space");

			Asm current = asmStack[ip];

			// LAM changes no data. It stores both addressing modes for all later instructions,
			// with the high half in am1 and the low half in am2.
			if (current is LAM)
			{
				am = (int)asmStack[ip].Operand[0];
				am1 = DepartAddressingMode(am, 1);
				am2 = DepartAddressingMode(am, 0);
				
				ip++;
			}
			else if (current is MOV)
			{
				// The source uses am1 and the destination am2. Only RAM or the stack can be a
				// destination.
				float src = getRealOperand(am1, asmStack[ip].Operand[0]);
	
				switch (am2)
				{
					case AM_RAM:
						SetRamHeapStackUnit((int)asmStack[ip].Operand[1], src);
						break;
					case AM_STK:
						RamStackPush(src);
						break;
					default:
						throw new ScriptException("Invalid addressing mode");
				}
				ip++;
			}
			else if (current is ADD)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				// Every binary operation pushes its result onto the RAM stack and does not store
				// it through am2.
				float sum	= left + right;
				RamStackPush(sum);
				ip++;
			}
			else if (current is SUB)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				// When both operands come from the stack, the first pop is the value pushed last.
				// Swapping restores push order: after pushing 7 and then 2, the result is 7 - 2 =
				// 5 and not -5.
				if (am1 == AM_STK && am2 == AM_STK)
					swapOperand(ref left, ref right);
				float sum	= left - right;
				RamStackPush(sum);
				ip++;
			}
			else if (current is MUL)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				float sum	= left * right;
				RamStackPush(sum);
				ip++;
			}
			else if (current is DIV)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				if (am1 == AM_STK && am2 == AM_STK)
					swapOperand(ref left, ref right);
				float sum	= left / right;
				RamStackPush(sum);
				ip++;
			}
			else if (current is MOD)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				if (am1 == AM_STK && am2 == AM_STK)
					swapOperand(ref left, ref right);
				float sum	= left % right;
				RamStackPush(sum);
				ip++;
			}
			else if (current is CE)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				// Comparisons and logic operations push 1 for true and 0 for false. Any nonzero
				// value counts as true.
				float ret	= (left == right ? 1 : 0);
				RamStackPush(ret);
				ip++; 
			}
			else if (current is CLE)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				if (am1 == AM_STK && am2 == AM_STK)
					swapOperand(ref left, ref right);
				float ret	= (left <= right ? 1 : 0);
				RamStackPush(ret);
				ip++;
			}
			else if (current is CGE)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				if (am1 == AM_STK && am2 == AM_STK)
					swapOperand(ref left, ref right);
				float ret	= (left >= right ? 1 : 0);
				RamStackPush(ret);
				ip++;
			}
			else if (current is CL)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				if (am1 == AM_STK && am2 == AM_STK)
					swapOperand(ref left, ref right);
				float ret	= (left < right ? 1 : 0);
				RamStackPush(ret);
				ip++;
			}
			else if (current is CG)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				if (am1 == AM_STK && am2 == AM_STK)
					swapOperand(ref left, ref right);
				float ret	= (left > right ? 1 : 0);
				RamStackPush(ret);
				ip++;
			}
			else if (current is CNE)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				float ret	= (left != right ? 1 : 0);
				RamStackPush(ret);
				ip++;
			}
			else if (current is AND)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				float ret	= (left != 0 && right != 0 ? 1 : 0);
				RamStackPush(ret);
				ip++;
			}
			else if (current is OR)
			{
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
				float right = getRealOperand(am2, asmStack[ip].Operand[1]);
	
				float ret	= (left != 0 || right != 0 ? 1 : 0);
				RamStackPush(ret);
				ip++;
			}
			else if (current is NOT)
			{
				// NOT reads only one operand, using am1.
				float left	= getRealOperand(am1, asmStack[ip].Operand[0]);
	
				float ret	= (left == 0 ? 1 : 0);
				RamStackPush(ret);
				ip++;
			}
			else if (current is JMP)
			{
				// Operand[0] is an absolute index into the instruction list, not an offset.
				ip = (int)asmStack[ip].Operand[0];
			}
			else if (current is JF)
			{
				// Pops the condition and jumps when it is nonzero. For example, a 1 on the stack
				// jumps, and a 0 falls through.
				float ret = RamStackPop();
				
				bool jmp = (ret != 0 ? true : false);
				
				if (jmp)
					ip = (int)asmStack[ip].Operand[0];
				else
					ip++;
			}
			else if (current is JT)
			{
				// Pops the condition and jumps when it is zero. A nonzero value falls through to
				// the next instruction.
				float ret = RamStackPop();

				bool jmp = (ret != 0 ? true : false);
				
				if (jmp)
					ip++;
				else
					ip = (int)asmStack[ip].Operand[0];
			}
			else if (current is HLT)
			{
				// ip is left on HLT, and false ends the Run loop and the stepping state.
				return false;
			}
			else if (current is ARG)
			{
				// Pushes Operand[1] and then Operand[0], so Operand[0] is on top and is read as
				// the addressing mode by the Pop methods.
				RamStackPush(asmStack[ip].Operand[1]);
				RamStackPush(asmStack[ip].Operand[0]);
				ip++;
			}
			else if (current is CALL)
			{
				// Operand[0] selects the function name from the table, and Operand[1] says how
				// many argument pairs the function consumes.
				int functionIndex = (int)asmStack[ip].Operand[0];
				if (functionIndex < 0 || functionIndex >= functionCallTable.Length)
					throw new ScriptException("Function table index " + functionIndex.ToString() + " out of range");
				string function = functionCallTable[functionIndex];
				int argc = (int)asmStack[ip].Operand[1];
				Call(function, argc);
	
				ip++;
			}
			else if (current is HAL)
			{
				// Sets the heap size. Stack pushes will then fail rather than write below that
				// bound.
				int size = (int)asmStack[ip].Operand[0];
				RamHeapMalloc(size);
				ip++;
			}
			else
			{
				throw new ScriptException("Unknown TASM instruction " + asmStack[ip].GetType().ToString());
			}			
			return true;
		}

		///	<summary>	Start a execution of running the asm code
		/// </summary>
        public void Run()
		{
			// Resets ip, both addressing modes to AM_NIL, and the stack. It keeps the heap bound
			// and the RAM contents.
			this.ip = 0;
			this.am = 0;
			sp = MEMORY_SIZE;
			am1 = DepartAddressingMode(am, 1);
			am2 = DepartAddressingMode(am, 0);
	
			// Runs until HLT returns false. Any ScriptException propagates and stops the run at
			// the failing instruction.
			while (excuteAsm())
			{
			}
		}

		///	<summary>	Execute a single step of the asm code
		/// </summary>
        public bool Step ()
        {
			// The first call after a stop only resets registers and reports the start state. It
			// executes nothing, so the first instruction runs on the second call.
			if (!stepping)
			{
				this.ip = 0;
				this.am = 0;
				sp = MEMORY_SIZE;
				am1 = DepartAddressingMode(am, 1);
				am2 = DepartAddressingMode(am, 0);
				stepping = true;

				this.eventArgs._setIP(ip);
				this.eventArgs._setAM(am);
				this.eventArgs._setSP(sp);
				this.eventArgs._setHP(heapPointer);
				this.OnTvmTickEvent(eventArgs);
		
				return true;
			}
			// After HLT, stepping becomes false, so the next Step starts the program again. If
			// this throws, stepping stays true.
			stepping = excuteAsm();

			this.eventArgs._setIP(ip);
			this.eventArgs._setAM(am);
			this.eventArgs._setSP(sp);
			this.eventArgs._setHP(heapPointer);
			this.OnTvmTickEvent(eventArgs);

			return stepping;
        }
		
		public void Stop()
		{
			// Only clears the stepping flag, so the next Step resets to the first instruction.
			stepping = false;
		}
		#endregion
	
		#region DebugTvmTick
		public delegate void DebugEventHandler(object sender, DebugEventArgs e);
		///	<summary>	Invoked when ever a safe stop is met (Between two instruction execution,
		///	be more specific, fetch and interpret event),
		/// or you probablly will receive a updating containing part of information you need.
		/// </summary>
		public event	DebugEventHandler TvmTickEvent;

		///	<summary>	Raises TvmTickEvent
		///	</summary>
		protected virtual void OnTvmTickEvent(DebugEventArgs e)
		{
			if (null != TvmTickEvent)
				TvmTickEvent(this, e);
		}

		/// <summary>
		/// The same args object is reused for every tick, so a handler that keeps it sees its
		/// values change on later steps.
		/// </summary>
		private DebugEventArgs eventArgs = new DebugEventArgs(0,0,0,0);
		#endregion
	
		/// <summary>
		/// Base class for all instructions. The concrete type picks the operation in excuteAsm, the
		/// opcode byte is used for storage, and the operand array holds zero, one or two floats.
		/// </summary>
		public abstract class Asm
		{
			protected byte opcode;
			public byte Opcode
			{
				get { return opcode; }
			}

            protected float[] operand;
			public float[] Operand
			{
				get { return operand; }
			} 

			protected Asm() { }

			public static Dictionary<byte, Type> BYTE_TYPE;
			public static Dictionary<Type, byte> TYPE_BYTE;
			/// <summary>
			/// Both maps must list the same pairs in opposite directions. Constructors use
			/// TYPE_BYTE, and Load and FromBytes use BYTE_TYPE, so an instruction type missing from
			/// either map breaks it.
			/// </summary>
			public static void Initialize()
			{
				BYTE_TYPE = new Dictionary<byte, Type>();
				TYPE_BYTE = new Dictionary<Type, byte>();
				
				BYTE_TYPE.Add(127, typeof(MOV));
				TYPE_BYTE.Add(typeof(MOV), 127);
				BYTE_TYPE.Add(126, typeof(LAM));
				TYPE_BYTE.Add(typeof(LAM), 126);
				
				BYTE_TYPE.Add(119, typeof(ADD));
				TYPE_BYTE.Add(typeof(ADD), 119);
				BYTE_TYPE.Add(118, typeof(SUB));
				TYPE_BYTE.Add(typeof(SUB), 118);
				BYTE_TYPE.Add(117, typeof(MUL));
				TYPE_BYTE.Add(typeof(MUL), 117);
				BYTE_TYPE.Add(116, typeof(DIV));
				TYPE_BYTE.Add(typeof(DIV), 116);
				BYTE_TYPE.Add(115, typeof(MOD));
				TYPE_BYTE.Add(typeof(MOD), 115);
				
				BYTE_TYPE.Add(109, typeof(CE));
				TYPE_BYTE.Add(typeof(CE), 109);
				BYTE_TYPE.Add(108, typeof(CLE));
				TYPE_BYTE.Add(typeof(CLE), 108);
				BYTE_TYPE.Add(107, typeof(CGE));
				TYPE_BYTE.Add(typeof(CGE), 107);
				BYTE_TYPE.Add(106, typeof(CL));
				TYPE_BYTE.Add(typeof(CL), 106);
				BYTE_TYPE.Add(105, typeof(CG));
				TYPE_BYTE.Add(typeof(CG), 105);
				BYTE_TYPE.Add(104, typeof(CNE));
				TYPE_BYTE.Add(typeof(CNE), 104);
				
				BYTE_TYPE.Add(99, typeof(AND));
				TYPE_BYTE.Add(typeof(AND), 99);
				BYTE_TYPE.Add(98, typeof(OR));
				TYPE_BYTE.Add(typeof(OR), 98);
				BYTE_TYPE.Add(97, typeof(NOT));
				TYPE_BYTE.Add(typeof(NOT), 97);
				
				BYTE_TYPE.Add(10, typeof(JMP));
				TYPE_BYTE.Add(typeof(JMP), 10);
				BYTE_TYPE.Add(11, typeof(JF));
				TYPE_BYTE.Add(typeof(JF), 11);
				BYTE_TYPE.Add(12, typeof(JT));
				TYPE_BYTE.Add(typeof(JT), 12);
				
				BYTE_TYPE.Add(0, typeof(HLT));
				TYPE_BYTE.Add(typeof(HLT), 0);
				BYTE_TYPE.Add(1, typeof(CALL));
				TYPE_BYTE.Add(typeof(CALL), 1);
				BYTE_TYPE.Add(2, typeof(ARG));
				TYPE_BYTE.Add(typeof(ARG), 2);
				BYTE_TYPE.Add(3, typeof(HAL));
				TYPE_BYTE.Add(typeof(HAL), 3);
			}

			/// <summary>
			/// Uses BitConverter, so the byte order is the machine's own.
			/// </summary>
			protected static byte[] parseNumberToBytes(float arg)
			{
				byte[] ret = BitConverter.GetBytes(arg);				
				return ret;
			}

			protected static float parseBytesToNumber(byte[] arg)
			{
				return BitConverter.ToSingle(arg, 0);
			}

			/// <summary>
			/// Appends 9 bytes per instruction: the opcode, then operand 1, then operand 2, each as
			/// 4 bytes. A missing operand is written as 0.
			/// </summary>
			public static void ToBytes(Asm asm, ref List<byte> bytes)
			{
				float op1 = null != asm.operand && asm.operand.Length >= 1 ? asm.operand[0] : 0;
				float op2 = null != asm.operand && asm.operand.Length >= 2 ? asm.operand[1] : 0;

				byte[] operand1 = parseNumberToBytes(op1);
				byte[] operand2 = parseNumberToBytes(op2);

				bytes.Add(asm.opcode);
				for (int i = 0; i < 4; ++i)
					bytes.Add(operand1[i]);
				for (int i = 0; i < 4; ++i)
					bytes.Add(operand2[i]);
			}

			/// <summary>
			/// Reads the first 9 bytes of the list and removes them, so repeated calls walk through
			/// a buffer that ToBytes filled. An unknown opcode makes the dictionary lookup throw.
			/// </summary>
			public static Asm FromBytes(ref List<byte> bytes)
			{
				byte opcode = bytes[0]; bytes.RemoveAt(0);
				byte[] op1 = new byte[] { bytes[0], bytes[1], bytes[2], bytes[3] }; bytes.RemoveRange(0, 4);
				byte[] op2 = new byte[] { bytes[0], bytes[1], bytes[2], bytes[3] }; bytes.RemoveRange(0, 4);

				float operand1 = parseBytesToNumber(op1);
				float operand2 = parseBytesToNumber(op2);

				Type type = BYTE_TYPE[opcode];
				TVM.Asm asm = (TVM.Asm)Activator.CreateInstance(type);
				if (null != asm.operand && asm.operand.Length >= 1)
					asm.operand[0] = operand1;
				if (null != asm.operand && asm.operand.Length >= 2)
					asm.operand[1] = operand2;
				return asm;
			}
		}

		#region Instructions Specifications
		/// <summary>
		/// Each instruction constructor takes its opcode from TYPE_BYTE and sizes its operand array
		/// for the values that excuteAsm reads.
		/// </summary>
		public class MOV : Asm
		{
			public MOV()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		/// <summary>
		/// One operand, holding the two modes packed by CombineAddressingMode.
		/// </summary>
		public class LAM : Asm
		{
			public LAM()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0 };
			}
		}

		public class ADD : Asm
		{
			public ADD()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class SUB : Asm
		{
			public SUB()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class MUL : Asm
		{
			public MUL()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class DIV : Asm
		{
			public DIV()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class MOD : Asm
		{
			public MOD()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class CE : Asm
		{
			public CE()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class CLE : Asm
		{
			public CLE()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class CGE : Asm
		{
			public CGE()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class CL : Asm
		{
			public CL()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class CG : Asm
		{
			public CG()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class CNE : Asm
		{
			public CNE()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class AND : Asm
		{
			public AND()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class OR : Asm
		{
			public OR()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class NOT : Asm
		{
			public NOT()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0 };
			}
		}

		public class JMP : Asm
		{
			public JMP()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0 };
			}
		}

		public class JF : Asm
		{
			public JF()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0 };
			}
		}

		public class JT : Asm
		{
			public JT()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0 };
			}
		}

		/// <summary>
		/// HLT has no operand array, so code that reads operands checks for null first.
		/// </summary>
		public class HLT : Asm
		{
			public HLT()
			{
				opcode = TYPE_BYTE[GetType()];
			}
		}

		public class CALL : Asm
		{
			public CALL()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class ARG : Asm
		{
			public ARG()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0, 0 };
			}
		}

		public class HAL : Asm
		{
			public HAL()
			{
				opcode = TYPE_BYTE[GetType()];
				operand = new float[] { 0 };
			}
		}
		#endregion
	
		/// <summary>
		/// A snapshot of the registers, raised after each Step. Only code in this assembly can
		/// change the values, through the internal setters.
		/// </summary>
		public class DebugEventArgs : EventArgs
		{
			private int ip = -1;
			public int IP { get { return ip; } }
			internal void _setIP(int _ip) { ip = _ip; }
			private int am;
			public int AM { get { return am; } }
			internal void _setAM(int _am) { am = _am; }
			private int sp = -1;
			public int SP { get { return sp; } }
			internal void _setSP(int _sp) { sp = _sp; }
			private int hp = -1;
			public int HP { get { return hp; } }
			internal void _setHP(int _hp) { hp = _hp; }
			
			public DebugEventArgs(int _ip, int _am, int _sp, int _hp)
			{
				ip = _ip;
				am = _am;
				sp = _sp;
				hp = _hp;
			}
		}
	}	
	#endregion
}
