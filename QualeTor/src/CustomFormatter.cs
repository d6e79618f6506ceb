/*
 * Acts as its own format provider and formats every argument as the string "Red".
 */
using System;

namespace QualeTor {
	class CustomFormatter: IFormatProvider, ICustomFormatter {
		public object GetFormat(Type type) {
			return this;
		}
        public string Format(string format, object arg, IFormatProvider formatProvider) {
			return "Red";
		}
	}
}
