// Stands in for the CMDLine command line parser: switches and "name=value" parameters, with aliases.
using System;
using System.Collections.Generic;

namespace CMDLine {
	public class CMDLineParser {
		public class CMDLineParserException : Exception {
			public CMDLineParserException(string message) : base(message) { }
		}

		public class Option {
			internal List<string> names = new List<string>();
			internal bool takesValue;
			internal bool required;
			public bool isMatched;
			/// The parameter's text (true for a switch); null until matched.
			public object Value;

			public void AddAlias(string alias) {
				names.Add(alias);
			}

			/// The value when arg names this option: the text after the name (after '=' or ':'
			/// when the name does not end with one); true for a switch; null when it does not match.
			internal object Match(string arg) {
				foreach (string name in names) {
					if (!takesValue) {
						if (string.Equals(arg, name, StringComparison.OrdinalIgnoreCase)) return true;
					} else if (arg.StartsWith(name, StringComparison.OrdinalIgnoreCase)) {
						string rest = arg.Substring(name.Length);
						if (name.EndsWith("=") || name.EndsWith(":")) return rest;
						if (rest.StartsWith("=") || rest.StartsWith(":")) return rest.Substring(1);
					}
				}
				return null;
			}
		}

		List<Option> options = new List<Option>();

		public Option AddBoolSwitch(string name, string description) {
			return AddOption(name, description, false, false);
		}

		public Option AddStringParameter(string name, string description, bool required) {
			return AddOption(name, description, true, required);
		}

		Option AddOption(string name, string description, bool takesValue, bool required) {
			Option opt = new Option();
			opt.names.Add(name);
			opt.takesValue = takesValue;
			opt.required = required;
			options.Add(opt);
			return opt;
		}

		/// Matches each argument that looks like an option ("-x", "--x", "/x" with no other '/' or '\' before any '=');
		/// others (such as the program's path) are skipped. Throws for an unknown option or a missing required one.
		public void Parse(string[] args) {
			foreach (Option opt in options) {
				opt.isMatched = false;
				opt.Value = null;
			}
			foreach (string arg in args) {
				if (!LooksLikeOption(arg)) continue;
				bool known = false;
				foreach (Option opt in options) {
					object value = opt.Match(arg);
					if (value == null) continue;
					opt.isMatched = true;
					opt.Value = value;
					known = true;
					break;
				}
				if (!known) throw new CMDLineParserException("Unknown option: " + arg);
			}
			foreach (Option opt in options) {
				if (opt.required && !opt.isMatched) throw new CMDLineParserException("Missing required option: " + opt.names[0]);
			}
		}

		static bool LooksLikeOption(string arg) {
			if (string.IsNullOrEmpty(arg)) return false;
			if (arg[0] == '-') return true;
			if (arg[0] != '/') return false;
			int end = arg.IndexOfAny(new char[] { '=', ':' });
			string name = end < 0 ? arg : arg.Substring(0, end);
			return name.IndexOfAny(new char[] { '/', '\\' }, 1) < 0;
		}
	}
}
