/*
 * Gives scripts numbered handles for opening, reading, writing and closing text files, passing
 * values through one shared argument list that each method reads and then fills with its result.
 * openFile creates a FileStream plus a reader and/or writer, stores them under the next id in a
 * static dictionary and returns that id as a float. The other methods turn the float back into an
 * int to find the entry. A handle stays in the dictionary until closeFile closes its streams and
 * removes it.
 */
using System;
using System.IO;
using System.Collections.Generic;


namespace Twiggery.Plugin.IO
{
    public class IO
    {
        /// <summary>
        /// Holds the streams opened for one handle; a null reader or writer means the file was not
        /// opened in that direction.
        /// </summary>
        internal class FileAttrib
        {
            public FileStream fileStream;
            public StreamReader streamReader;
            public StreamWriter streamWriter;

            public FileAttrib(FileStream fs, StreamWriter sw)
            {
                fileStream = fs;
                streamWriter = sw;
            }
            public FileAttrib(FileStream fs, StreamReader sr)
            {
                fileStream = fs;
                streamReader = sr;
            }
            public FileAttrib(FileStream fs, StreamReader sr, StreamWriter sw)
            {
                fileStream = fs;
                streamReader = sr;
                streamWriter = sw;
            }

            /// <summary>
            /// Closes the writer before the reader and the FileStream, so its buffered text is
            /// flushed to the file while the stream is still open.
            /// </summary>
            public void Close()
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                }
                if (streamReader != null)
                {
                    streamReader.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Last id handed out; it is pre-incremented before use, so the first handle is 1 and ids
        /// are not reused after a close.
        /// </summary>
        static int idf = 0;
        static Dictionary<int, FileAttrib> files = new Dictionary<int, FileAttrib>();
        
        
        public static void openFile(List<object> args)
        {
            // Expects the mode first and the file name second; any further entries are discarded
            // by the Clear.
            String mode = (String)args[0];
            String fileName = (String)args[1];
            args.Clear();
            float fid = -1.0f;
            
            switch(mode)
            {
                case "rw":
                    {
                        FileStream _file = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        StreamWriter _sw = new StreamWriter(_file);
                        StreamReader _sr = new StreamReader(_file);
                        FileAttrib _fileAttrib = new FileAttrib(_file, _sw);
                        _fileAttrib.streamReader = _sr;
                        files[++idf] = _fileAttrib;
                        fid = idf;
                        break;
                    }
                
                case "w":
                    {
                        // FileMode.Truncate throws when the file does not exist, so the file is
                        // first created with OpenOrCreate and closed, then reopened truncated to
                        // zero length.
                        FileStream _file = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write);
                        _file.Close();
                        _file = new FileStream(fileName, FileMode.Truncate, FileAccess.Write);
                        StreamWriter _sw = new StreamWriter(_file);
                        FileAttrib _fileAttrib = new FileAttrib(_file, _sw);
                        files[++idf] = _fileAttrib;
                        fid = idf;
                        break;
                    }
                    
                case "r":
                {
                        // FileMode.Open makes a missing file throw here instead of creating it.
                        FileStream _file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                        StreamReader _sr = new StreamReader(_file);
                        FileAttrib _fileAttrib = new FileAttrib(_file, _sr);
                        files[++idf] = _fileAttrib;
                        fid = idf;
                        break;
                    }
                    
                default:
                    throw new Exception("Invalid file access option " + mode);
            } 
            // The id goes back as a float; -1 is only the starting value, since each mode that
            // completes stores a real id and an unknown mode throws.
            args.Add(fid);
            
        }//openFile
        
        static void closeFile(List<object> args)
        {
            // The argument arrives boxed as a float, so it is unboxed to float first and then
            // converted; unboxing straight to int would throw InvalidCastException.
            int fid = (int)(float)args[0];
            
            // An unknown or already closed id is ignored, and the args are left as they were.
            if(files.ContainsKey(fid))
            {
                FileAttrib fa = files[fid];
                fa.Close();
                files.Remove(fid);
            }
            
        }//closeFile
        
        static void writeFile(List<object> args)
        {
            // The handle is the last entry; everything before it is text to write.
            int fid = (int)(float)args[args.Count - 1];
            
            if(files.ContainsKey(fid))
            {
                FileAttrib fa = files[fid];
                args.RemoveAt(args.Count - 1);
                // Writes from the last entry back to the first, so args [a, b, fid] write b and
                // then a.
                for(int i = args.Count - 1; i >= 0; i--)
                {
                    object o = args[i];
                    // A two-character backslash-n string is written as a CRLF line break; other
                    // values go to Write unchanged.
                    if(o.Equals("\\n"))
                    {
                        o = "\r\n";
                    }
                    fa.streamWriter.Write(o);    
                }
                // Nothing is flushed here; buffered text reaches the file when the handle is
                // closed.
                args.Clear();
            }
        }//writeFile
        
        public static void readFile(List<object> args)
        {
            int count = 0;
            int index = 0;
            int fid = 0;
            // Three entries mean count, index and handle; one entry means read a whole line,
            // marked by count and index of -1.
            if(args.Count == 3)
            {
                count = (int)(float)args[0];
                index = (int)(float)args[1];
                fid = (int)(float)args[2];
            }
            else if(args.Count == 1)
            {
                count = -1;
                index = -1;
                fid = (int)(float)args[0];
                
            }
            else
            {
                throw new Exception("Invalid read file arguments");
            }
            // An unknown handle, a write-only file or the end of the file leaves the list empty,
            // returning no value.
            args.Clear();
            if(files.ContainsKey(fid))
            {
                FileAttrib fa = files[fid];
                if(fa.streamReader != null)
                {
                    string s = null;
                    if(-1 == count)
                    {
                        s = fa.streamReader.ReadLine();
                    }
                    else
                    {
                        // Read fills the buffer from index, so it holds index plus count
                        // characters; for example count 4, index 1 reads up to 4 characters.
                        char[] chars = new char[index + count];
                        int c = fa.streamReader.Read(chars, index, count);
                        s = 0 == c ? null : new string(chars, index, c);
                    }
                    if (null != s)
                    {
                        // The text read must parse as a float, and that number is the only value
                        // returned; for example a line "3.5" returns 3.5f.
                        float f = float.Parse(s);
                        args.Add(f);
                    }
                }
            }
                    
            
        }//readFile
       
    }//IO
    
}//namespace
