using System;
using System.Collections;
using System.Drawing;
using System.IO;
using AGI.Drawing;

namespace AGI.Resource {
	/// <summary>
	/// An AGI picture resource: a stream of colour, line and fill commands 
	/// drawn onto a visual and a priority screen.
	/// </summary>
	public class Picture {
		private ArrayList commandStack = new ArrayList();
		private AGIPicture screen = new AGIPicture();
		private bool isModified;

		/// <summary>
		/// Creates an empty picture.
		/// </summary>
		public Picture() {
		}

		/// <summary>
		/// Decodes a picture resource as a file holds it.
		/// </summary>
		/// <param name="data">The resource's bytes: commands up to 0xFF.</param>
		/// <exception cref="InvalidDataException">A byte is not a command, or 
		/// a command's arguments are incomplete.</exception>
		public Picture(byte[] data) {
			int pos = 0;
			while ( pos < data.Length && data[pos] != 0xFF ) {
				// A command's arguments are the bytes below 0xF0 that follow its code
				int codePos = pos++;
				while ( pos < data.Length && data[pos] < 0xF0 ) pos++;
				commandStack.Add(Command.Read(data, codePos, pos));
			}
		}

		/// <summary>
		/// Width and height of the picture in AGI pixels.
		/// </summary>
		public static Size Size {
			get { return new Size(160, 168); }
		}

		/// <summary>
		/// The commands, in drawing order.
		/// </summary>
		public ArrayList CommandStack {
			get { return commandStack; }
		}

		/// <summary>
		/// Has the picture changed since it was opened or saved?
		/// </summary>
		public bool IsModified {
			get { return isModified; }
			set { isModified = value; }
		}

		/// <summary>
		/// The screens the commands draw on.
		/// </summary>
		public AGIPicture Screen {
			get { return screen; }
		}

		/// <summary>
		/// Inserts a command.
		/// </summary>
		/// <param name="command">Command to insert.</param>
		/// <param name="index">Position it takes in the command stack.</param>
		public void AddCommand(Command command, int index) {
			commandStack.Insert(index, command);
			isModified = true;
		}

		/// <summary>
		/// Removes a command.
		/// </summary>
		/// <param name="command">Command to remove.</param>
		public void RemoveCommand(Command command) {
			commandStack.Remove(command);
			isModified = true;
		}

		/// <summary>
		/// Removes the command at the specified position.
		/// </summary>
		/// <param name="index">Position in the command stack.</param>
		public void RemoveCommand(int index) {
			commandStack.RemoveAt(index);
			isModified = true;
		}

		/// <summary>
		/// Encodes the picture as a resource file holds it.
		/// </summary>
		/// <returns>The commands in order, then 0xFF.</returns>
		public byte[] Encode() {
			MemoryStream stream = new MemoryStream();
			foreach ( Command command in commandStack ) command.Encode(stream);
			stream.WriteByte(0xFF);
			return stream.ToArray();
		}

		/// <summary>
		/// A picture command. Each kind is the class of that name nested in it.
		/// </summary>
		public abstract class Command {
			/// <summary>
			/// The command's points, as boxed System.Drawing.Point values.
			/// </summary>
			protected ArrayList pointList = new ArrayList();

			/// <summary>
			/// The command's points; empty for colour and disable commands.
			/// </summary>
			public ArrayList PointList {
				get { return pointList; }
			}

			/// <summary>
			/// Appends a point.
			/// </summary>
			public void AddPoint(Point point) {
				pointList.Add(point);
			}

			/// <summary>
			/// Removes the last point.
			/// </summary>
			public void UndoPoint() {
				pointList.RemoveAt(pointList.Count - 1);
			}

			/// <summary>
			/// Draws the command onto the screens.
			/// </summary>
			public abstract void Draw(AGIPicture screen);

			/// <summary>
			/// Gives commands that draw the same pixels in fewer bytes.
			/// </summary>
			/// <returns>The replacements, or null to keep this command.</returns>
			public virtual Command[] Optimize() {
				return null;
			}

			/// <summary>
			/// Code byte that starts this kind of command.
			/// </summary>
			protected abstract byte Code {
				get;
			}

			/// <summary>
			/// Writes the command's code and arguments; by default it has none.
			/// </summary>
			internal virtual void Encode(Stream stream) {
				stream.WriteByte(Code);
			}

			/// <summary>
			/// Reads the command's arguments; by default it has none.
			/// </summary>
			/// <param name="data">Resource data.</param>
			/// <param name="start">Position of the first argument.</param>
			/// <param name="end">Position after the last argument.</param>
			/// <returns>Were the arguments complete?</returns>
			protected virtual bool Decode(byte[] data, int start, int end) {
				return start == end;
			}

			/// <summary>
			/// Decodes the command whose code is at start and whose arguments end 
			/// at end.
			/// </summary>
			internal static Command Read(byte[] data, int start, int end) {
				Command command;
				switch ( data[start] ) {
					case 0xF0: command = new VisualColor(0); break;
					case 0xF1: command = new DisableVisual(); break;
					case 0xF2: command = new PriorityColor(0); break;
					case 0xF3: command = new DisablePriority(); break;
					case 0xF4: command = new YCorner(); break;
					case 0xF5: command = new XCorner(); break;
					case 0xF6: command = new AbsoluteLine(); break;
					case 0xF7: command = new RelativeLine(); break;
					case 0xF8: command = new Fill(); break;
					default:
						throw new InvalidDataException(string.Format(
							"Byte 0x{0:X2} at offset {1} is not a known command.", 
							data[start], start));
				}
				if ( !command.Decode(data, start + 1, end) ) {
					throw new InvalidDataException(string.Format(
						"Command 0x{0:X2} at offset {1} has incomplete or invalid arguments.", 
						data[start], start));
				}
				return command;
			}

			/// <summary>
			/// A command whose one argument is a colour index.
			/// </summary>
			public abstract class ColorCommand : Command {
				private AGI.Drawing.Color color;

				/// <summary>
				/// Class constructor
				/// </summary>
				/// <param name="colorIndex">Index of the colour.</param>
				protected ColorCommand(int colorIndex) {
					color = new AGI.Drawing.Color(colorIndex);
				}

				/// <summary>
				/// The colour the command sets.
				/// </summary>
				public AGI.Drawing.Color Color {
					get { return color; }
					set { color = value; }
				}

				internal override void Encode(Stream stream) {
					base.Encode(stream);
					stream.WriteByte((byte)color.ColorIndex);
				}

				protected override bool Decode(byte[] data, int start, int end) {
					if ( end - start != 1 || data[start] > 15 ) return false;
					color = new AGI.Drawing.Color(data[start]);
					return true;
				}
			}

			/// <summary>
			/// Sets the visual colour and turns visual drawing on.
			/// </summary>
			public class VisualColor : ColorCommand {
				/// <summary>
				/// Class constructor
				/// </summary>
				/// <param name="colorIndex">Index of the visual colour.</param>
				public VisualColor(int colorIndex) : base(colorIndex) {
				}

				protected override byte Code {
					get { return 0xF0; }
				}

				public override void Draw(AGIPicture screen) {
					screen.VisualColor = Color.ColorIndex;
				}
			}

			/// <summary>
			/// Turns visual drawing off.
			/// </summary>
			public class DisableVisual : Command {
				protected override byte Code {
					get { return 0xF1; }
				}

				public override void Draw(AGIPicture screen) {
					screen.VisualColor = -1;
				}
			}

			/// <summary>
			/// Sets the priority colour and turns priority drawing on.
			/// </summary>
			public class PriorityColor : ColorCommand {
				/// <summary>
				/// Class constructor
				/// </summary>
				/// <param name="colorIndex">Index of the priority colour.</param>
				public PriorityColor(int colorIndex) : base(colorIndex) {
				}

				protected override byte Code {
					get { return 0xF2; }
				}

				public override void Draw(AGIPicture screen) {
					screen.PriorityColor = Color.ColorIndex;
				}
			}

			/// <summary>
			/// Turns priority drawing off.
			/// </summary>
			public class DisablePriority : Command {
				protected override byte Code {
					get { return 0xF3; }
				}

				public override void Draw(AGIPicture screen) {
					screen.PriorityColor = -1;
				}
			}

			/// <summary>
			/// Flood fills at each of its points.
			/// </summary>
			public class Fill : Command {
				/// <summary>
				/// Class constructor
				/// </summary>
				/// <param name="point">First point to fill at.</param>
				public Fill(Point point) {
					AddPoint(point);
				}

				internal Fill() {
				}

				protected override byte Code {
					get { return 0xF8; }
				}

				public override void Draw(AGIPicture screen) {
					foreach ( Point point in pointList ) screen.Fill(point);
				}

				internal override void Encode(Stream stream) {
					base.Encode(stream);
					foreach ( Point point in pointList ) WritePoint(stream, point);
				}

				protected override bool Decode(byte[] data, int start, int end) {
					while ( start < end ) {
						if ( !ReadPoint(data, ref start, end) ) return false;
					}
					return pointList.Count > 0;
				}
			}

			/// <summary>
			/// Lines joining its points, each point written as two bytes. The 
			/// other line kinds write the points after the first in one byte each.
			/// </summary>
			public class AbsoluteLine : Command {
				/// <summary>
				/// Class constructor
				/// </summary>
				/// <param name="point">First point of the line.</param>
				public AbsoluteLine(Point point) {
					AddPoint(point);
				}

				internal AbsoluteLine() {
				}

				protected override byte Code {
					get { return 0xF6; }
				}

				public override void Draw(AGIPicture screen) {
					// The first line runs from the first point to itself, so a 
					// one-point line plots that pixel.
					for ( int i = 0 ; i < pointList.Count ; i++ ) {
						screen.DrawLine((Point)pointList[Math.Max(i - 1, 0)], 
							(Point)pointList[i]);
					}
				}

				/// <summary>
				/// Becomes one XCorner or YCorner when the legs alternate horizontal 
				/// and vertical, else one RelativeLine when every step fits a 
				/// relative byte.
				/// </summary>
				public override Command[] Optimize() {
					if ( pointList.Count < 2 ) return null;
					AbsoluteLine[] kinds = { new XCorner(), new YCorner(), 
						new RelativeLine() };
					foreach ( AbsoluteLine kind in kinds ) {
						kind.pointList = new ArrayList(pointList);
						if ( kind.FitsAll() ) {
							if ( kind.GetType() == GetType() ) return null;
							return new Command[] { kind };
						}
					}
					return null;
				}

				/// <summary>
				/// Can the leg to the point at index be written as this kind writes 
				/// it?
				/// </summary>
				protected virtual bool Fits(Point from, Point to, int index) {
					return true;
				}

				/// <summary>
				/// Writes the point at index, which ends a leg from the point before.
				/// </summary>
				protected virtual void WriteStep(Stream stream, Point from, Point to, 
					int index) {
					WritePoint(stream, to);
				}

				/// <summary>
				/// Reads the next point after the first.
				/// </summary>
				/// <returns>Were its bytes complete?</returns>
				protected virtual bool ReadStep(byte[] data, ref int pos, int end) {
					return ReadPoint(data, ref pos, end);
				}

				private bool FitsAll() {
					for ( int i = 1 ; i < pointList.Count ; i++ ) {
						if ( !Fits((Point)pointList[i - 1], (Point)pointList[i], i) ) 
							return false;
					}
					return true;
				}

				internal override void Encode(Stream stream) {
					// A line that its kind cannot write, such as a relative step of 
					// dx -7, is written as the absolute line that draws the same.
					if ( !FitsAll() ) {
						AbsoluteLine line = new AbsoluteLine();
						line.pointList = pointList;
						line.Encode(stream);
						return;
					}
					base.Encode(stream);
					for ( int i = 0 ; i < pointList.Count ; i++ ) {
						if ( i == 0 ) WritePoint(stream, (Point)pointList[0]);
						else WriteStep(stream, (Point)pointList[i - 1], 
							(Point)pointList[i], i);
					}
				}

				protected override bool Decode(byte[] data, int start, int end) {
					if ( !ReadPoint(data, ref start, end) ) return false;
					while ( start < end ) {
						if ( !ReadStep(data, ref start, end) ) return false;
					}
					return true;
				}
			}

			/// <summary>
			/// Lines whose legs alternate horizontal and vertical, the first 
			/// horizontal. Each point after the first is written as the one 
			/// coordinate that its leg changes.
			/// </summary>
			public class XCorner : AbsoluteLine {
				protected override byte Code {
					get { return 0xF5; }
				}

				/// <summary>
				/// Is the leg to the point at index horizontal?
				/// </summary>
				protected virtual bool IsHorizontal(int index) {
					return index % 2 == 1;
				}

				protected override bool Fits(Point from, Point to, int index) {
					if ( IsHorizontal(index) ) return from.Y == to.Y;
					return from.X == to.X;
				}

				protected override void WriteStep(Stream stream, Point from, Point to, 
					int index) {
					stream.WriteByte((byte)(IsHorizontal(index) ? to.X : to.Y));
				}

				protected override bool ReadStep(byte[] data, ref int pos, int end) {
					Point point = (Point)pointList[pointList.Count - 1];
					if ( IsHorizontal(pointList.Count) ) point.X = data[pos++];
					else point.Y = data[pos++];
					AddPoint(point);
					return true;
				}
			}

			/// <summary>
			/// Lines whose legs alternate vertical and horizontal, the first 
			/// vertical.
			/// </summary>
			public class YCorner : XCorner {
				protected override byte Code {
					get { return 0xF4; }
				}

				protected override bool IsHorizontal(int index) {
					return index % 2 == 0;
				}
			}

			/// <summary>
			/// Lines whose points after the first are written as one byte steps: 
			/// bit 7 the sign of dx, bits 6-4 its size, bit 3 the sign of dy, bits 
			/// 2-0 its size.
			/// </summary>
			public class RelativeLine : AbsoluteLine {
				protected override byte Code {
					get { return 0xF7; }
				}

				/// <summary>
				/// A step of dx -7 would give a byte of 0xF0 or more, which reads as 
				/// a command.
				/// </summary>
				protected override bool Fits(Point from, Point to, int index) {
					int dx = to.X - from.X;
					int dy = to.Y - from.Y;
					return dx >= -6 && dx <= 7 && dy >= -7 && dy <= 7;
				}

				protected override void WriteStep(Stream stream, Point from, Point to, 
					int index) {
					int dx = to.X - from.X;
					int dy = to.Y - from.Y;
					stream.WriteByte((byte)((dx < 0 ? 0x80 | -dx << 4 : dx << 4) 
						| (dy < 0 ? 0x08 | -dy : dy)));
				}

				protected override bool ReadStep(byte[] data, ref int pos, int end) {
					int step = data[pos++];
					int dx = (step >> 4) & 7;
					int dy = step & 7;
					Point point = (Point)pointList[pointList.Count - 1];
					point.Offset((step & 0x80) != 0 ? -dx : dx, 
						(step & 0x08) != 0 ? -dy : dy);
					AddPoint(point);
					return true;
				}
			}

			/// <summary>
			/// Writes a point as its x and y bytes.
			/// </summary>
			private static void WritePoint(Stream stream, Point point) {
				stream.WriteByte((byte)point.X);
				stream.WriteByte((byte)point.Y);
			}

			/// <summary>
			/// Reads a point from its x and y bytes and appends it.
			/// </summary>
			/// <returns>Were both bytes there?</returns>
			private bool ReadPoint(byte[] data, ref int pos, int end) {
				if ( end - pos < 2 ) return false;
				AddPoint(new Point(data[pos], data[pos + 1]));
				pos += 2;
				return true;
			}
		}
	}
}
