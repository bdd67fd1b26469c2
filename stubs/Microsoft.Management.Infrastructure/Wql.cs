/*
 * Stand-in for Microsoft.Management.Infrastructure: the small WQL subset understood by the
 * in-process Hyper-V host: SELECT * FROM <class> [WHERE <condition>], where the condition is
 * made of <property> = <value> and <property> LIKE <pattern> joined by AND / OR, with parentheses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Management.Infrastructure;

internal sealed class WqlQuery
{
	public string ClassName;
	public Func<CimInstance, bool> Where = instance => true;

	public static WqlQuery Parse(string text)
	{
		return new WqlParser(text ?? "").Parse();
	}
}

internal sealed class WqlParser
{
	enum Kind { Word, Text, Symbol, End }

	readonly struct Token
	{
		public Token(Kind kind, string value)
		{
			Kind = kind;
			Value = value;
		}

		public Kind Kind { get; }

		public string Value { get; }
	}

	readonly string text;
	readonly List<Token> tokens = new List<Token>();
	int next;

	public WqlParser(string text)
	{
		this.text = text;
		Tokenize();
	}

	public WqlQuery Parse()
	{
		var query = new WqlQuery();
		ExpectWord("SELECT");
		if (!TrySymbol("*"))
		{
			// A property list is accepted; whole instances are returned anyway.
			do
				Take(Kind.Word);
			while (TrySymbol(","));
		}
		ExpectWord("FROM");
		query.ClassName = Take(Kind.Word);
		if (TryWord("WHERE"))
			query.Where = ParseOr();
		Take(Kind.End);
		return query;
	}

	Func<CimInstance, bool> ParseOr()
	{
		Func<CimInstance, bool> left = ParseAnd();
		while (TryWord("OR"))
		{
			Func<CimInstance, bool> first = left, second = ParseAnd();
			left = instance => first(instance) || second(instance);
		}
		return left;
	}

	Func<CimInstance, bool> ParseAnd()
	{
		Func<CimInstance, bool> left = ParseComparison();
		while (TryWord("AND"))
		{
			Func<CimInstance, bool> first = left, second = ParseComparison();
			left = instance => first(instance) && second(instance);
		}
		return left;
	}

	Func<CimInstance, bool> ParseComparison()
	{
		if (TrySymbol("("))
		{
			Func<CimInstance, bool> inner = ParseOr();
			Take(Kind.Symbol, ")");
			return inner;
		}
		string property = Take(Kind.Word);
		if (TrySymbol("="))
		{
			string value = TakeValue();
			return instance => string.Equals(AsText(instance.Get(property)), value, StringComparison.OrdinalIgnoreCase);
		}
		ExpectWord("LIKE");
		var pattern = new Regex("^" + LikeToRegex(TakeValue()) + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		return instance =>
		{
			string value = AsText(instance.Get(property));
			return value != null && pattern.IsMatch(value);
		};
	}

	// A quoted string, or an unquoted number / TRUE / FALSE.
	string TakeValue()
	{
		if (tokens[next].Kind == Kind.Text)
			return tokens[next++].Value;
		string word = Take(Kind.Word);
		if (decimal.TryParse(word, NumberStyles.Number, CultureInfo.InvariantCulture, out _) || word.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || word.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
			return word;
		throw Invalid("'" + word + "' is not a value");
	}

	// How a property value compares in WQL; arrays and nulls never match.
	static string AsText(object value)
	{
		switch (value)
		{
			case null:
			case Array:
				return null;
			case string text:
				return text;
			case DateTime time:
				return Dmtf.Format(time);
			case IFormattable formattable:
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			default:
				return value.ToString();
		}
	}

	static string LikeToRegex(string pattern)
	{
		var regex = new StringBuilder();
		foreach (char c in pattern)
		{
			if (c == '%')
				regex.Append(".*");
			else if (c == '_')
				regex.Append('.');
			else
				regex.Append(Regex.Escape(c.ToString()));
		}
		return regex.ToString();
	}

	void Tokenize()
	{
		int i = 0;
		while (i < text.Length)
		{
			char c = text[i];
			if (char.IsWhiteSpace(c))
			{
				i++;
			}
			else if (c == '\'' || c == '"')
			{
				var value = new StringBuilder();
				i++;
				while (i < text.Length && text[i] != c)
				{
					if (text[i] == '\\' && i + 1 < text.Length)
						i++;
					value.Append(text[i++]);
				}
				if (i == text.Length)
					throw Invalid("unterminated string");
				i++;
				tokens.Add(new Token(Kind.Text, value.ToString()));
			}
			else if ("()=,*".IndexOf(c) >= 0)
			{
				tokens.Add(new Token(Kind.Symbol, c.ToString()));
				i++;
			}
			else if (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.')
			{
				int start = i;
				while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '-' || text[i] == '.'))
					i++;
				tokens.Add(new Token(Kind.Word, text.Substring(start, i - start)));
			}
			else
			{
				throw Invalid("unexpected '" + c + "'");
			}
		}
		tokens.Add(new Token(Kind.End, null));
	}

	string Take(Kind kind, string value = null)
	{
		Token token = tokens[next];
		if (token.Kind != kind || (value != null && token.Value != value))
			throw Invalid(token.Kind == Kind.End ? "unexpected end" : "unexpected '" + token.Value + "'");
		next++;
		return token.Value;
	}

	bool TryWord(string keyword)
	{
		if (tokens[next].Kind != Kind.Word || !tokens[next].Value.Equals(keyword, StringComparison.OrdinalIgnoreCase))
			return false;
		next++;
		return true;
	}

	void ExpectWord(string keyword)
	{
		if (!TryWord(keyword))
			throw Invalid(keyword + " expected");
	}

	bool TrySymbol(string symbol)
	{
		if (tokens[next].Kind != Kind.Symbol || tokens[next].Value != symbol)
			return false;
		next++;
		return true;
	}

	CimException Invalid(string reason)
	{
		return new CimException(NativeErrorCode.InvalidQuery, "Invalid query \"" + text + "\": " + reason + ".");
	}
}
