/*
 * Stores two line template GameObjects and a callback that fills a line, given as a
 * TLineAccessorObject, from a TData item. The constructor only stores them, and Show does no work.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Talletra.UI.uGUI
{
    public class InfiniteScroller<TData,
                                  TLineAccessorObject>
    {
        private GameObject _lineTemplate;
        private GameObject _alternateLineTemplate;
        private Action<TData, TLineAccessorObject> _fillLineCallback;

        public InfiniteScroller(GameObject lineTemplate,
                                GameObject alternateLineTemplate,
                                Action<TData, TLineAccessorObject> fillLineCallback)
        {
            _lineTemplate = lineTemplate;
            _alternateLineTemplate = alternateLineTemplate;
            _fillLineCallback = fillLineCallback;
        }

        public void Show()
        {
            
        }
    }
}
