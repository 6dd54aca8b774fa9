/*
 * While enabled and while the camera is on, casts a ray each frame from the camera toward every
 * tracked object against the hideable objects' colliders. A hit makes the hit object's group
 * transparent by swapping materials, and a frame with no hit swaps every object back. Each swap
 * exchanges a renderer material with the matching slot of MaterialsForTransparency, so that slot
 * holds whichever version is not shown. Setting Enabled subscribes to or leaves the update
 * dispatcher, and turning it off restores opacity.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Talletra;
using Talletra.Logging;
using Talletra.Flows;

using UnityEngine;

namespace GolfMini
{
    public class OccludingObjectsTransparencyManager : IMonoBehaviourEventConsumer, IUpdateConsumer
    {
        private const float _alphaValue = 0.6f;

        private IMonoBehaviourEventDispatcher _mbed;
        private bool _enabled;
        private GameObject _camera;
        private GameObject[] _trackedObjects;
        private List<TransparencyHideableObject> _hideableObjects;
        /// <summary>
        /// Groups currently swapped to transparent. This list keeps a group from being swapped
        /// twice, which would put its opaque materials back.
        /// </summary>
        private List<int> _transparentObjectGroups;

        public OccludingObjectsTransparencyManager(IMonoBehaviourEventDispatcher mbed, GameObject camera, List<TransparencyHideableObject> hideableObjects, params GameObject[] trackedObjects)
        {
            _mbed = mbed;
            _camera = camera;
            _trackedObjects = trackedObjects;
            _hideableObjects = hideableObjects;

            _transparentObjectGroups = new List<int>();
        }

        void IUpdateConsumer.Update()
        {
            if (_camera.camera.enabled)
            {
                RaycastHit hit;
                bool boxHit = false;
                int hittedBoxGroup = -1;

                // One group is chosen per frame: the first hit box, in list order, for the last
                // tracked object that hits anything. Groups already transparent stay so until a
                // frame with no hit.
                foreach (var tracked in _trackedObjects)
                {
                    var cameraToTracked = tracked.transform.position - _camera.transform.position;

                    foreach (var box in _hideableObjects)
                    {
                        // The ray stops at the tracked object's distance, so boxes behind it do
                        // not count.
                        if (box.collider.Raycast(new Ray(_camera.transform.position, cameraToTracked), out hit, cameraToTracked.magnitude))
                        {
                            boxHit = true;
                            hittedBoxGroup = box.HidingGroup;
                            break;
                        }
                    }
                }

                if (boxHit)
                {
                    //will lazily create transparent versions and replace materials
                    if (!_transparentObjectGroups.Contains(hittedBoxGroup))
                    {
                        makeObjectsTransparent(hittedBoxGroup);
                    }
                }
                else if (_transparentObjectGroups.Count > 0)
                {
                    undoTransparencyForAllObjects();
                }
            }
        }

        public bool Enabled
        {
            set
            {
                // Assigning the current value again does nothing.
                if (value != _enabled)
                {
                    _enabled = value;
                    if (_enabled)
                    {
                        _mbed.AutoSubscribe(this);
                    }
                    else
                    {
                        _mbed.UnSubscribe(this);

                        if (_transparentObjectGroups.Count > 0)
                        {
                            undoTransparencyForAllObjects();
                        }
                    }
                }
            }
        }

        private void makeObjectsTransparent(int groupFilter)
        {
            foreach (var item in _hideableObjects)
            {
                // A filter of -1 matches every object.
                if (groupFilter == -1 || item.HidingGroup == groupFilter)
                {
                    var materials = item.gameObject.renderer.materials;
                    for (int i = 0; i < item.MaterialsForTransparency.Length; i++)
                    {
                        var material = item.MaterialsForTransparency[i];

                        // Only slots holding a material whose name contains "transparent" are
                        // swapped, and their alpha is set to 0.6 first. The slot then keeps the
                        // opaque material taken from the renderer.
                        if (material.name.Contains("transparent"))
                        {
                            material.color = new Color(material.color.r, material.color.g, material.color.b, _alphaValue);

                            var opaque = item.gameObject.renderer.materials[i];
                            materials[i] = material;
                            item.MaterialsForTransparency[i] = opaque;
                        }
                    }

                    // The edited array is assigned back because renderer.materials hands out a
                    // copy.
                    item.gameObject.renderer.materials = materials;
                }
            }

            _transparentObjectGroups.Add(groupFilter);
        }

        private void undoTransparencyForAllObjects()
        {
            foreach (var item in _hideableObjects)
            {
                var materials = item.gameObject.renderer.materials;

                for (int i = 0; i < item.gameObject.renderer.materials.Length; i++)
                {
                    var material = materials[i];

                    // Renderer materials named "transparent" are the swapped-in ones. Each goes
                    // back to its slot and the stored opaque material returns to the renderer, so
                    // slots must line up with the renderer's material indices.
                    if (material.name.Contains("transparent"))
                    {
                        var opaque = item.MaterialsForTransparency[i];
                        item.MaterialsForTransparency[i] = material;
                        materials[i] = opaque;
                    }
                }

                item.gameObject.renderer.materials = materials;
            }

            _transparentObjectGroups.Clear();
        }
    }
}
