/*
 * Checks the picture resource code end to end. The AllKinds bytes are decoded into a command
 * stack, checked, and encoded back. Malformed bytes must throw with the offending byte and offset,
 * and a modified relative line must fall back to an absolute encoding. Commands drawn on the
 * screen must switch visual and priority drawing, and absolute lines must optimize into corner or
 * relative forms. Points and Optimized turn commands into strings the asserts can compare.
 */
using System;
using System.Drawing;
using System.IO;
using NUnit.Framework;
using AGI.Resource;

namespace VisualAGI.Tests {
	/// <summary>
	/// The rules of the resource format: decoding, encoding, drawing and 
	/// optimizing commands.
	/// </summary>
	[TestFixture]
	public class PictureTests {
		/// <summary>
		/// A resource that holds all nine kinds of command.
		/// </summary>
		internal static readonly byte[] AllKinds = {
			0xF0, 0x01,							// VisualColor Blue
			0xF2, 0x05,							// PriorityColor 5
			0xF6, 0x0A, 0x0A, 0x1E, 0x0A,		// AbsoluteLine (10,10) (30,10)
			0xF5, 0x0A, 0x14, 0x1E, 0x1E,		// XCorner (10,20) (30,20) (30,30)
			0xF4, 0x32, 0x14, 0x1E, 0x3C,		// YCorner (50,20) (50,30) (60,30)
			0xF7, 0x0A, 0x28, 0x22, 0xA9,		// RelativeLine (10,40) (12,42) (10,41)
			0xF8, 0x05, 0x32,					// Fill (5,50)
			0xF1,								// DisableVisual
			0xF3,								// DisablePriority
			0xFF };

		/// <summary>
		/// Formats a command's points as "x,y" pairs separated by single spaces. Trim drops the
		/// trailing space, and a command with no points gives an empty string.
		/// </summary>
		internal static string Points(Picture.Command command) {
			string points = "";
			foreach ( Point point in command.PointList ) 
				points += point.X + "," + point.Y + " ";
			return points.Trim();
		}

		[Test]
		public void DecodeReadsEveryKindAndEncodeGivesBackTheBytes() {
			Picture picture = new Picture(AllKinds);
			string kinds = "";
			foreach ( Picture.Command command in picture.CommandStack ) 
				kinds += command.GetType().Name + " ";
			Assert.AreEqual("VisualColor PriorityColor AbsoluteLine XCorner YCorner " 
				+ "RelativeLine Fill DisableVisual DisablePriority ", kinds);
			Assert.AreEqual(1, ((Picture.Command.VisualColor)
				picture.CommandStack[0]).Color.ColorIndex);
			Assert.AreEqual("10,20 30,20 30,30", 
				Points((Picture.Command)picture.CommandStack[3]));
			Assert.AreEqual("50,20 50,30 60,30", 
				Points((Picture.Command)picture.CommandStack[4]));
			Assert.AreEqual("10,40 12,42 10,41", 
				Points((Picture.Command)picture.CommandStack[5]));
			// This is a byte-for-byte round trip: decoding and then encoding AllKinds must
			// reproduce it, and encoding alone must leave the picture unmodified.
			Assert.AreEqual(AllKinds, picture.Encode());
			Assert.IsFalse(picture.IsModified);
		}

		[Test]
		public void DecodeNamesTheByteAndOffsetOfBadData() {
			string[] messages = new string[3];
			byte[][] bad = {
				new byte[] { 0x05, 0xFF },					// no command code first
				new byte[] { 0xF0, 0x01, 0xF9, 0xFF },		// pen command: unknown here
				new byte[] { 0xF6, 0x0A, 0x0A, 0x1E, 0xFF } };	// half a point
			// Each bad input is decoded on its own and its exception message is kept for the
			// checks below. Assert.Throws fails the test if no InvalidDataException is raised.
			for ( int i = 0 ; i < bad.Length ; i++ ) {
				messages[i] = Assert.Throws<InvalidDataException>(
					delegate { new Picture(bad[i]); }).Message;
			}
			StringAssert.Contains("0x05 at offset 0", messages[0]);
			StringAssert.Contains("0xF9 at offset 2", messages[1]);
			// The reported offset is that of the command's code byte, not of the cut-off point, so
			// the truncated line reports offset 0.
			StringAssert.Contains("0xF6 at offset 0", messages[2]);
		}

		[Test]
		public void EncodeWritesARelativeStepOfDxMinus7AsAnAbsoluteLine() {
			Picture picture = new Picture(new byte[] { 0xF7, 0x14, 0x14, 0x11, 0xFF });
			Picture.Command line = (Picture.Command)picture.CommandStack[0];
			// Moving the second point to (13,21) makes the step from (20,20) dx -7, dy +1. The
			// expected output is an absolute line whose point bytes are 0x0D = 13 and 0x15 = 21.
			line.PointList[1] = new Point(13, 21);
			Assert.AreEqual(new byte[] { 0xF6, 0x14, 0x14, 0x0D, 0x15, 0xFF }, 
				picture.Encode());
		}

		[Test]
		public void CommandsSetTheDrawingStateAndDrawTheirPoints() {
			Picture picture = new Picture(new byte[] { 
				0xF0, 0x01, 0xF2, 0x07, 0xF6, 0x05, 0x05, 
				0xF1, 0xF6, 0x06, 0x06, 0xF3, 0xF6, 0x07, 0x07, 0xFF });
			picture.Screen.DrawCommands(picture.CommandStack);
			Bitmap visual = picture.Screen.VisualBitmap;
			Bitmap priority = picture.Screen.PriorityBitmap;
			Assert.AreEqual(1, AGIPictureTests.ColorAt(visual, 5, 5));
			Assert.AreEqual(7, AGIPictureTests.ColorAt(priority, 5, 5));
			// Visual drawing is disabled before (6,6), so the test expects 15 there while priority
			// still gets 7. After priority is disabled too, (7,7) must read 4 in the priority
			// bitmap.
			Assert.AreEqual(15, AGIPictureTests.ColorAt(visual, 6, 6));
			Assert.AreEqual(7, AGIPictureTests.ColorAt(priority, 6, 6));
			Assert.AreEqual(4, AGIPictureTests.ColorAt(priority, 7, 7));
		}

		[Test]
		public void OptimizeChoosesCornerElseRelativeElseKeeps() {
			Assert.AreEqual("XCorner 10,10 20,10 20,30", Optimized(10, 10, 20, 10, 20, 30));
			Assert.AreEqual("YCorner 10,10 10,20 30,20", Optimized(10, 10, 10, 20, 30, 20));
			// Steps (+7,-7) then (-6,+7) fit the relative form. The step from (10,10) to (3,11)
			// has dx -7, and a single point has nothing to shorten, so both return null.
			Assert.AreEqual("RelativeLine 10,10 17,3 11,10", Optimized(10, 10, 17, 3, 11, 10));
			// dx -7 and diagonal steps fit neither
			Assert.AreEqual("", Optimized(10, 10, 3, 11));
			Assert.AreEqual("", Optimized(10, 10));

			Picture picture = new Picture(AllKinds);
			foreach ( Picture.Command command in picture.CommandStack ) {
				// Only absolute lines are candidates, so every other decoded kind must return null
				// from Optimize.
				if ( command.GetType().Name != "AbsoluteLine" ) 
					Assert.IsNull(command.Optimize(), command.GetType().Name);
			}
		}

		/// <summary>
		/// Optimizes an absolute line through the specified coordinates.
		/// </summary>
		private static string Optimized(params int[] coordinates) {
			Picture.Command line = new Picture.Command.AbsoluteLine(
				new Point(coordinates[0], coordinates[1]));
			for ( int i = 2 ; i < coordinates.Length ; i += 2 ) 
				line.AddPoint(new Point(coordinates[i], coordinates[i + 1]));
			// Null means no shorter form. Otherwise exactly one replacement command is expected,
			// reported as its kind name followed by its points.
			Picture.Command[] optimized = line.Optimize();
			if ( optimized == null ) return "";
			Assert.AreEqual(1, optimized.Length);
			return optimized[0].GetType().Name + " " + Points(optimized[0]);
		}
	}
}
