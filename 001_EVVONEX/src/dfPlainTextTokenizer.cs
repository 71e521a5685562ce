/*
 * Splits plain text into Text tokens for runs of non-whitespace, a Newline token per '\n' and
 * Whitespace tokens for other blank runs, dropping '\r'. One lazily created instance owns the
 * token list, which each call clears and refills.
 */
using System;
using System.Collections.Generic;

public class dfPlainTextTokenizer
{

	#region Static variables 

	private static dfPlainTextTokenizer singleton;

	#endregion

	#region Private variables 

	private List<dfMarkupToken> tokens = new List<dfMarkupToken>();

	#endregion

	/// <summary>
	/// Every call returns the same list object, so the next call empties it; callers must copy it
	/// to keep results.
	/// </summary>
	public static List<dfMarkupToken> Tokenize( string source )
	{

		// Create singleton instance if it is null
		if( dfPlainTextTokenizer.singleton == null )
			dfPlainTextTokenizer.singleton = new dfPlainTextTokenizer();

		return dfPlainTextTokenizer.singleton.tokenize( source );

	}

	private List<dfMarkupToken> tokenize( string source )
	{

		// Clear object pools
		dfMarkupToken.Reset();
		dfMarkupTokenAttribute.Reset();

		tokens.Clear();

		var position = 0;
		var start = 0;
		var sourceLength = source.Length;
		while( position < sourceLength )
		{

			// '\r' gets no token, so "a\r\nb" yields Text, Newline, Text.
			if( source[ position ] == '\r' )
			{

				position += 1;
				start = position;

			}
			else
			{

				// Parse content
				while( position < sourceLength && !char.IsWhiteSpace( source[ position ] ) )
				{
					++position;
				}

				if( position > start )
				{
					// End index is inclusive: in "ab c" the first Text spans 0 to 1.
					tokens.Add( dfMarkupToken.Obtain( source, dfMarkupTokenType.Text, start, position - 1 ) );
					start = position;
				}

				if( position < sourceLength )
				{
					if( source[ position ] == '\n' )
					{

						tokens.Add( dfMarkupToken.Obtain( source, dfMarkupTokenType.Newline, position, position ) );

						position += 1;
						start = position;

					}
				}

				// Stopping at line breaks leaves them for the '\r' skip or Newline token.
				while( position < sourceLength && source[ position ] != '\n' && source[ position ] != '\r' && char.IsWhiteSpace( source[ position ] ) )
				{
					++position;
				}

				if( position > start )
				{
					tokens.Add( dfMarkupToken.Obtain( source, dfMarkupTokenType.Whitespace, start, position - 1 ) );
					start = position;
				}

			}

		}

		return this.tokens;

	}

}
