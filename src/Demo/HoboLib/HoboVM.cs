/*
 * Interprets a binary command stream. The header holds a signature string, a count byte and that
 * many opcode definitions, each giving a code, a name and parameter types. CheckDefinitions binds
 * each defined code to the handler registered under that name and throws if one is missing, so
 * every Register call must come before Execute. Execute then reads opcode bytes one at a time and
 * decodes their parameters, including repeated groups. It calls each handler with the opcode as
 * the first parameter until the stream ends. WriteHeader emits the same header layout that
 * ValidateHeader reads.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Syvidor.Demo.HoboLib.Gpu;
using Syvidor.Demo.HoboLib.Loaders;
using OpenGL;

namespace Syvidor.Demo.HoboLib
{
	public class HoboVM
	{
		/// <summary>
		/// Definitions store these values as raw bytes, so reordering them changes the stream
		/// format.
		/// </summary>
		public enum ParameterType
		{
			RepeatCount,
			OpcodeValue,
			IntValue,
			FloatValue,
			StringValue
		}

		/// <summary>
		/// A tagged value: only the field that matches Type is set.
		/// </summary>
		public class Parameter
		{
			ParameterType _type;

			int _int;
			float _float;
			string _string;
			OpcodeDefinition _opcode;

			public ParameterType Type { get { return _type; } }
			public int Int { get { return _int; } }
			public float Float { get { return _float; } }
			public string String { get { return _string; } }
			public OpcodeDefinition Opcode { get { return _opcode; } }

			private Parameter() { }

			public static Parameter OpcodeValue(OpcodeDefinition value)
			{
				return new Parameter { _type = ParameterType.OpcodeValue, _opcode = value };
			}

			public static Parameter IntValue(int value)
			{
				return new Parameter { _type = ParameterType.IntValue, _int = value };
			}

			public static Parameter FloatValue(float value)
			{
				return new Parameter { _type = ParameterType.FloatValue, _float = value };
			}

			public static Parameter StringValue(string value)
			{
				return new Parameter { _type = ParameterType.StringValue, _string = value };
			}
		}

		const String _signature = "HoboVM";

		public class OpcodeDefinition
		{
			int _code;
			string _name;
			ParameterType[] _parameters;

			public int Code { get { return _code; } }
			public string Name { get { return _name; } }
			public ParameterType[] Parameters { get { return _parameters; } }

			public OpcodeDefinition(int code, string name, ParameterType[] parameters)
			{
				_code = code;
				_name = name;
				_parameters = parameters;
			}

			/// <summary>
			/// Layout is a code byte, a length-prefixed name string, a count byte, and then one
			/// byte per parameter type.
			/// </summary>
			public static OpcodeDefinition Read(BinaryReader reader)
			{
				byte numericcode = reader.ReadByte();
				string name = reader.ReadString();
				byte pcount = reader.ReadByte();
				byte[] bytepars = reader.ReadBytes(pcount);
				ParameterType[] parameters = new ParameterType[pcount];
				for (int i = 0; i < pcount; ++i)
				{
					parameters[i] = (ParameterType)bytepars[i];
				}

				return new OpcodeDefinition(numericcode, name, parameters);
			}

			public void Write(BinaryWriter writer)
			{
				// The code is cast to a byte, so only codes 0-255 survive a round trip.
				writer.Write((byte)_code);
				writer.Write(_name);
				writer.Write((byte)_parameters.Length);
				for (int i = 0; i < _parameters.Length; ++i)
				{
					writer.Write((byte)_parameters[i]);
				}
			}
		}

		OpcodeDefinition[] _opcodes;
		public delegate void CommandHandlerDelegate(HoboVM hobo, Parameter[] parameters);
		CommandHandlerDelegate[] _functions;

		/// <summary>
		/// Dictionary.Add makes Register throw when the same name is registered twice.
		/// </summary>
		Dictionary<string, CommandHandlerDelegate> _namedFunctions = new Dictionary<string, CommandHandlerDelegate>();

		BinaryReader _reader;

		private void CheckSignature()
		{
			string sign = _reader.ReadString();
			if (sign != _signature)
				throw new InvalidOperationException("ERROR: unknown stream format");
		}

		private void CheckDefinitions()
		{
			// 256 slots cover every possible byte code; a later definition with the same code
			// overwrites the earlier one.
			_opcodes = new OpcodeDefinition[256];
			_functions = new CommandHandlerDelegate[256];

			byte defcount = _reader.ReadByte();
			for (int i = 0; i < defcount; ++i)
			{
				OpcodeDefinition def = OpcodeDefinition.Read(_reader);
				_opcodes[def.Code] = def;
				CommandHandlerDelegate handler;
				_namedFunctions.TryGetValue(def.Name, out handler);
				if (handler == null)
					throw new InvalidOperationException(string.Format("ERROR: VM requires opcode {0} ({1}), but not handler was registered", def.Name, def.Code));
				_functions[def.Code] = handler;
			}
		}

		private void ValidateHeader()
		{
			CheckSignature();
			CheckDefinitions();
		}

		public static void WriteHeader(BinaryWriter writer, OpcodeDefinition[] opdefs)
		{
			writer.Write(_signature);

			writer.Write((byte)opdefs.Length);
			foreach (var d in opdefs)
				d.Write(writer);
		}

		public void Execute(System.IO.Stream stream)
		{
			_reader = new BinaryReader(stream, Encoding.UTF8);

			ValidateHeader();

			// The first opcode is read outside the loop, so a stream that ends right after the
			// header throws EndOfStreamException here.
			byte op = _reader.ReadByte();
			bool cont = true;
			while (cont)
			{
				OpcodeDefinition opcode = _opcodes[op];
				if (opcode == null)
					throw new InvalidOperationException(string.Format("ERROR: undefined opcode {0}", op));

				int cmdcounter = 0;
				int repeatcounternew = opcode.Parameters.Length;
				int repeatcounter = 0;
				// The opcode definition itself is parameter 0, so decoded values start at index 1.
				List<Parameter> parameters = new List<Parameter>() { Parameter.OpcodeValue(opcode) };
				while (cmdcounter < opcode.Parameters.Length)
				{
					// OpcodeValue entries match no case and read nothing.
					switch (opcode.Parameters[cmdcounter])
					{
						case ParameterType.RepeatCount:
							{
								// The repeat byte itself is not added to the parameters, so a
								// handler has to infer the count from the array length; the group
								// after it is read at least once, even when the count is 0 or 1.
								repeatcounter = stream.ReadByte();
								repeatcounternew = cmdcounter + 1;
							}
							break;
						case ParameterType.IntValue:
							{
								parameters.Add(Parameter.IntValue(_reader.ReadInt32()));
							}
							break;
						case ParameterType.FloatValue:
							{
								parameters.Add(Parameter.FloatValue(_reader.ReadSingle()));
							}
							break;
						case ParameterType.StringValue:
							{
								parameters.Add(Parameter.StringValue(_reader.ReadString()));
							}
							break;
					}

					++cmdcounter;

					// Example: types [Int, RepeatCount, Float, Float] with a repeat byte of 3 read
					// the int, set the restart index to 2, and read two floats; at the end the
					// counter jumps back to 2 twice more, giving one int and six floats.
					if (repeatcounter > 1 && cmdcounter == opcode.Parameters.Length)
					{
						cmdcounter = repeatcounternew;
						repeatcounter = repeatcounter - 1;
					}
				}

				var handler = _functions[op];
				if (handler != null)
					handler(this, parameters.ToArray());
				else
					Logger.Log(String.Format("[hobo] WARNING: unknown function {0}", opcode.Name));

				// End of stream is only accepted between commands; if the stream ends in the
				// middle of a command's parameters, the exception propagates.
				try
				{
					op = _reader.ReadByte();
				}
				catch (EndOfStreamException)
				{
					cont = false;
				}
			}
		}

		/// <summary>
		/// Returns this so registrations can be chained.
		/// </summary>
		public HoboVM Register(string name, CommandHandlerDelegate function)
		{
			_namedFunctions.Add(name, function);
			return this; // builder pattern
		}
	}
}
