using Talletra.Logging;
using UnityEngine;


namespace GolfMini
{
    /// <summary>
    /// Picks a QualitySettings.masterTextureLimit from RAM, VRAM, screen size and max texture size.
    /// 0 is full, 1 is half and 2 is quarter resolution, and each check can only raise the limit
    /// through Mathf.Max.
    /// </summary>
    public class PerformanceConfiguration
    {
        private const float _wxgaPixelCount = 1280 * 768;
        private const int _halfResBaseMemoryThreshold = 120;
        private const int _quarterResBaseMemoryThreshold = 50;

        private ILogger _log;

        public PerformanceConfiguration(Talletra.IPlatform platform)
        {
            _log = Talletra.Logging.Logger.Current;

            // This is the screen's pixel count relative to 1280x768. A 1920x1080 screen gives
            // 2073600 / 983040 ≈ 2.11.
            float resolutionPixelFactor = Screen.width * Screen.height / _wxgaPixelCount;
            int systemMemory = SystemInfo.systemMemorySize; //RAM
            int graphicsMemory = SystemInfo.graphicsMemorySize; //VRAM

            int masterTextureLimit = 0;

            //compute resolution-based vram thresholds
            float quarterResMemoryThreshold = _quarterResBaseMemoryThreshold * 0.85f + _quarterResBaseMemoryThreshold * 0.15f * resolutionPixelFactor;
            float halfResMemoryThreshold = _halfResBaseMemoryThreshold * 0.95f + _halfResBaseMemoryThreshold * 0.05f * resolutionPixelFactor;

            _log.Info("RAM = {0}, VRAM = {1}. VRAM half res threshold = {2}, quarter res threshold = {3}", systemMemory, graphicsMemory, halfResMemoryThreshold, quarterResMemoryThreshold);

            if (systemMemory < 650 )
            {
                _log.Info("Texture resolution capped to half res because RAM < 650");
                masterTextureLimit = Mathf.Max(masterTextureLimit, 1); //even on bi-cores even with 128 Mb VRAM, the game is really choppy
            }

            // This is checked after the 650 test, so a device under 300 ends at quarter resolution
            // either way.
            if (systemMemory < 300)
            {
                _log.Info("Texture resolution capped to quarter res because RAM < 350");
                masterTextureLimit = Mathf.Max(masterTextureLimit, 2);
            }



            // The quarter test comes first because any value below it is also below the half
            // threshold.
            if (graphicsMemory < quarterResMemoryThreshold)
            {
                _log.Info("Texture resolution capped to quarter res because of VRAM");
                masterTextureLimit = Mathf.Max(masterTextureLimit, 2);
            }
            else if (graphicsMemory < halfResMemoryThreshold)
            {
                _log.Info("Texture resolution capped to half res because of VRAM");
                masterTextureLimit = Mathf.Max(masterTextureLimit, 1);
            }

            if ( SystemInfo.maxTextureSize <= 2048 ) //may be wrong assumption but devices with only 2048 as max texture size are 768 or 512p, so we limit to half res for them
            {
                _log.Info("Texture resolution capped to half res because max texture size <= 2048");
                masterTextureLimit = Mathf.Max(masterTextureLimit, 1);
            }

            //Set final Master Texture Limit

            if (masterTextureLimit == 0)
            {
                _log.Info("Using full resolution textures because device seems capable of handling it");
            }
            else if (masterTextureLimit == 1)
            {
                _log.Info("Using half resolution textures");
            }
            else if (masterTextureLimit == 2)
            {
                _log.Info("Using quarter resolution textures");
            }

            // Writing the setting only when it differs means an unchanged limit never triggers a
            // texture reload.
            if (QualitySettings.masterTextureLimit != masterTextureLimit) //in a comprehensive test this avoids 1 frame visual glitch at app start when texture quality shouldn't be changed
            {
                QualitySettings.masterTextureLimit = masterTextureLimit;
            }
        }
    }
}
