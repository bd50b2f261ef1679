/*
 * Checks the two text streams: one passes on writes only as whole lines until flushed, and the
 * other serves reads from a character enumerator.
 */
using System.Collections.Generic;
using Xunit;

namespace dralavex.Tests {
	public class StreamTests {
		[Fact]
		public void BufferedStreamSplitsWritesIntoWholeLines() {
			var lines = new List<string>();
			var buffered = new BufferedTextIOStream(lines.Add);

			buffered.stream.write("a");
			buffered.stream.write("b\nc\nd");
			// "d" has no newline, so TryRead holds it back; after "e" is written, only Flush emits
			// "de".
			buffered.TryRead(100);
			Assert.Equal(new[] { "ab", "c" }, lines);

			buffered.stream.write("e");
			buffered.TryRead(100);
			Assert.Equal(2, lines.Count);

			buffered.Flush();
			Assert.Equal(new[] { "ab", "c", "de" }, lines);
		}

		[Fact]
		public void TextStreamReadsLinesAndCharacters() {
			var stream = new TextIOStream(null, "ab\ncde".GetEnumerator());

			Assert.Equal("ab", stream.readline());
			Assert.Equal("c", stream.read(1));
			Assert.Equal("de", stream.read());
			// At the end of the characters, readline returns an empty string.
			Assert.Equal("", stream.readline());
		}
	}
}
