/*
 * Combines several boolean switches with AND: each caller takes a token from Token(), and the
 * combined value is true only while every issued token is enabled. Setting a token's Enabled
 * recomputes the parent at once, so IsEnabledCombined is always current.
 */
using System.Collections.Generic;

namespace GolfMini
{
    public class MulitpleAndEnable
    {
        private bool _isEnabledCombined;
        private List<MultipleEnableAccessToken> _tokens = new List<MultipleEnableAccessToken>();


        /// <summary>
        /// With no tokens issued, IsEnabledCombined returns this default; after the first token,
        /// the tokens alone decide it.
        /// </summary>
        public MulitpleAndEnable(bool defaultValue = false)
        {
            _isEnabledCombined = defaultValue;
        }

        public bool IsEnabledCombined { get { return _isEnabledCombined; } }

        public MultipleEnableAccessToken Token()
        {
            // The new token copies the current combined value, so taking a token never changes the
            // result by itself.
            MultipleEnableAccessToken ret = new MultipleEnableAccessToken(parent: this, initialEnabled: _isEnabledCombined);
            _tokens.Add(ret);
            updateEnabledCombined();
            return ret;
        }

        private void updateEnabledCombined()
        {
            _isEnabledCombined = true;
            foreach (MultipleEnableAccessToken token in _tokens)
            {
                if (!token.Enabled)
                {
                    _isEnabledCombined = false;
                    break;
                }
            }
        }

        public class MultipleEnableAccessToken
        {
            private bool _enabled;
            private MulitpleAndEnable _parent;

            public MultipleEnableAccessToken(MulitpleAndEnable parent, bool initialEnabled)
            {
                _parent = parent;
                _enabled = initialEnabled;
            }

            public bool Enabled
            {
                get { return _enabled; }
                set { _enabled = value; _parent.updateEnabledCombined(); }
            }
        }
    }
}
