using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System;

namespace dralavex {
    /// <summary>
    /// IO stream
    /// </summary>
    public class TextIOStream
    {
        private Action<string> m_OnWrite;
        private IEnumerator<char> m_OnRead;

        /// <summary>
        /// Constructor
        /// </summary>
        public TextIOStream(Action<string> onWrite, IEnumerator<char> onRead)
        {
            m_OnWrite = onWrite;
            m_OnRead = onRead;
        }

        // methods used by the developer
        /// <summary>
        /// Write to the output stream
        /// </summary>
        public void write(string input)
        {
            m_OnWrite?.Invoke(input);
        }

        /// <summary>
        /// Write to the output stream
        /// </summary>
        public void writelines(string[] input)
        {
            foreach (var inp in input)
            {
                m_OnWrite?.Invoke(inp);
            }
        }

        /// <summary>
        /// Read from the input stream
        /// </summary>
        public string read(int size = -1)
        {
            StringBuilder sb = new StringBuilder();
            // A negative size never counts down to zero, so -1 reads until the source ends; size 0
            // reads nothing.
            while ((size--) != 0 && m_OnRead.MoveNext())
                sb.Append(m_OnRead.Current);
            return sb.ToString();
        }

        /// <summary>
        /// Read all from the input stream
        /// </summary>
        public string readall()
        {
            return read(-1);
        }

        /// <summary>
        /// Read a line from the input stream
        /// </summary>
        public string readline()
        {
            StringBuilder sb = new StringBuilder();
            // The newline is consumed but left out of the result; an exhausted source returns
            // whatever was gathered, possibly empty.
            while (m_OnRead.MoveNext() && m_OnRead.Current != '\n')
            {
                sb.Append(m_OnRead.Current);
            }
            return sb.ToString();
        }

        public void flush()
        {

        }

        public void close()
        {
            m_OnWrite = null;
        }
    }

    /// <summary>
    /// Buffered IO Stream
    /// </summary>
    public class BufferedTextIOStream
    {
        private ConcurrentQueue<string> buffer;
        private StringBuilder danglingLine;
        private Action<string> lineReader;
        public TextIOStream stream { get; private set; }

        public BufferedTextIOStream(Action<string> inLineReader)
        {
            buffer = new ConcurrentQueue<string>();
            danglingLine = new StringBuilder();
            // The input side is an empty source, so reads on this stream return an empty string.
            stream = new TextIOStream(OnWrite, "".GetEnumerator());
            lineReader = inLineReader;
        }

        /// <summary>
        /// Called when buffered stream output is written to
        /// </summary>
        public void OnWrite(string input)
        {
            // The queue lets a script thread write while another thread drains it with TryRead.
            buffer.Enqueue(input);
        }

        /// <summary>
        /// Tries to read at most maxMessageCount messages from buffer, and pass at most maxMessageCount lines to be processed
        /// </summary>
        public void TryRead(int maxMessageCount)
        {
            StringBuilder sb = new StringBuilder();
            string message;
            while (maxMessageCount-- > 0 && buffer.TryDequeue(out message))
            {
                sb.Append(message);
            }
            message = sb.ToString();
            if (message.Length == 0) return;

            // Splitting on '\n' yields one more piece than there are newlines: "a\nb\n" gives
            // ["a","b",""], so every piece but the last is a finished line and the last is the
            // start of the next.
            string[] lines = message.Split('\n');
            // No newline in the batch, so everything is carried over and the handler is not
            // called.
            if (lines.Length == 1)
            {
                danglingLine.Append(lines[0]);
                return;
            }
            else
            {
                // Text carried over from earlier calls belongs in front of the first finished
                // line.
                lines[0] = danglingLine.Append(lines[0]).ToString();
                danglingLine.Clear();
                // The last piece, possibly empty, is held until a later newline or Flush completes
                // it.
                danglingLine.Append(lines[lines.Length - 1]);
                for (int i = 0; i < lines.Length - 1; i++)
                {
                    lineReader(lines[i]);
                }
            }
        }

        /// <summary>
        /// Flush all buffered contents
        /// </summary>
        public void Flush(int maxMessages = int.MaxValue)
        {
            TryRead(maxMessages);
            // Emits the unterminated tail as a last line so trailing output is not held back.
            if (danglingLine.Length > 0)
            {
                lineReader(danglingLine.ToString());
                danglingLine.Clear();
            }
        }
    }

}
