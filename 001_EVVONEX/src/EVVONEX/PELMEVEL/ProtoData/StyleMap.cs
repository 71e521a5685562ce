/*
 * Holds default expression tables for controls: a base table plus named style tables. Merged
 * combines two maps. GetDefaults resolves a style name to that style's table layered over the base
 * defaults and caches the result for each name.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;

namespace EVVONEX.PELMEVEL.ProtoData
{
	public class StyleMap
	{
		private Dictionary<string, Expression> _defaults;
		private Dictionary<string, Dictionary<string, Expression>> _styles;
		private Dictionary<string, Dictionary<string, Expression>> _cache;

		public StyleMap(Dictionary<string, Expression> defaults_,
			Dictionary<string, ProtoControl.ProtoStyle> styles_)
		{
			_defaults = defaults_;
			if(styles_ != null)
			{
				_styles = new Dictionary<string, Dictionary<string, Expression>>(styles_.Count);
				foreach(KeyValuePair<string, ProtoControl.ProtoStyle> pair in styles_)
					_styles.Add(pair.Key, pair.Value.Defaults);
			}
		}

		public StyleMap(ProtoControl.ProtoControlList list_)
			: this(list_.Defaults, list_.Styles)
		{}

		public StyleMap Merged(StyleMap that_)
		{
			if(that_ == null)
				return this;
			StyleMap result = new StyleMap(_defaults.Merged(that_._defaults), null);
			// When one side has no style tables, the other side's dictionary is shared rather than
			// copied.
			if(_styles == null)
				result._styles = that_._styles;
			else if(that_._styles == null)
				result._styles = _styles;
			else
			{
				result._styles = new Dictionary<string, Dictionary<string, Expression>>(_styles);
				foreach(KeyValuePair<string, Dictionary<string, Expression>> pair in that_._styles)
				{
					// A style found on both sides is merged entry by entry; a style found on one
					// side only is taken as it is.
					if(!result._styles.ContainsKey(pair.Key))
						result._styles.Add(pair.Key, pair.Value);
					else
						result._styles[pair.Key] = result._styles[pair.Key].Merged(pair.Value);
				}
			}
			return result;
		}

		public Dictionary<string, Expression> GetDefaults(string style_)
		{
			// A null or empty style name returns the base table directly, without touching the
			// cache.
			if(string.IsNullOrEmpty(style_))
				return _defaults;
			_cache = _cache ?? new Dictionary<string, Dictionary<string, Expression>>();
			return _cache.GetOrCreate(style_, () =>
				{
					// GetOrDefault gives null for a map built with no style table, so it falls back to
					// the base defaults.
					Dictionary<string, Expression> style =
						_styles.GetOrDefault(style_);
					// An unknown style name yields the base defaults, and that answer is cached as
					// well.
					if(style != null)
						return style.Merged(_defaults);
					return _defaults;
				});
		}
	}
}
