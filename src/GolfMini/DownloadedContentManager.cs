/*
 * Keeps a disk cache of the store manifest's images, one file per image id, and serves ball
 * textures from it with a Resources fallback. A scan lists the ids already on disk and queues the
 * missing images. Downloading then runs a few chains, each fetching one image and, on success,
 * pulling the next from the queue. Failed images go back to the queue and are retried at once
 * while the socket is open, or else when it reopens and authenticates. When the last request
 * finishes the disk is rescanned, and once nothing is missing, files for ids no longer in the
 * manifest are deleted.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using BestHTTP;

using Talletra;
using Talletra.Flows;
using Talletra.Logging;

using GolfMini.Model;

using UnityEngine;

namespace GolfMini
{
    public class DownloadedContentManager
    {
        private string _downloadedContentSubfolder = "/dlcontent/images";
        /// <summary>
        /// With id 42 the file is image-42.dlc inside the storage folder.
        /// </summary>
        private string _imageFileIdBasedFormat = "image-{0}.dlc";

        private ILogger _log;

        private string _texturesStoragePath;

        private Queue<ContentImage> _imageDownloadQueue;

        private RootModel _rootModel;
        private bool _processsingDownloadQueue;

        private APISocket.APISocketMessageReceiver _persistentReceiver;

        /// <summary>
        /// Ids found on disk by the last scan. Successful downloads reach it only through the
        /// rescan at the end of a batch.
        /// </summary>
        private HashSet<int> _downloadedImageIds;

        private APISocket _socket;
        /// <summary>
        /// Chains that stopped because a download failed while the socket was closed. The socket's
        /// reopen handler restarts that many at once.
        /// </summary>
        private int _downloadSlotsWaitingForSocketOpen;

        private FeatureSwitches _featureSwitches;
        /// <summary>
        /// Counts only HTTP requests in flight. An image whose file already exists completes
        /// without changing it.
        /// </summary>
        private int _downloadsInProgress;

        public SceneEvent<int> OnImagesToDownload = new SceneEvent<int>(processPastEvents: false);

        /// <summary>
        /// Carries the number of images still to fetch: queued plus in flight.
        /// </summary>
        public SceneEvent<int> OnDownloadProgress = new SceneEvent<int>(processPastEvents: true);

        public DownloadedContentManager(ShopController shopController, RootModel rootModel, APISocket socket, FeatureSwitches featureSwitches)
        {
            _log = Talletra.Logging.Logger.Current;
            _imageDownloadQueue = new Queue<ContentImage>();
            _downloadedImageIds = new HashSet<int>();

            _rootModel = rootModel;

            _socket = socket;
            _featureSwitches = featureSwitches;

            _log.Info("persistent data path: {0}", Application.persistentDataPath);
            _texturesStoragePath = Application.persistentDataPath + _downloadedContentSubfolder;

            // With the shop switch off nothing is wired and no scan runs, so the queue and the id
            // set stay empty.
            if (featureSwitches.Shop.Value == true)
            {
                _persistentReceiver = socket.PersistentReceiver();
                _persistentReceiver.OnOpenAndAuthenticated(() =>
                {
                    // Chains stalled by a closed socket resume with their stalled count. If none
                    // were stalled, the reconnect just rescans.
                    if (_downloadSlotsWaitingForSocketOpen > 0)
                    {
                        _log.Info("socket is now open and authenticated and _downloadSlotsWaitingForSocketOpen = {0}, so we're lauching {0} concurrent downloads", _downloadSlotsWaitingForSocketOpen);
                        var concurrentDownloads = _downloadSlotsWaitingForSocketOpen;
                        _downloadSlotsWaitingForSocketOpen = 0;
                        downloadNextMissingImage(concurrentDownloads);
                    }
                    else
                    {
                        checkContentToDownload();
                    }
                });

                // Manifest updates rescan only while authenticated. Otherwise the rescan waits for
                // the socket's open-and-authenticated handler.
                shopController.OnStoreManifestUpdatedPersistent += () =>
                    {
                        if (socket.IsAuthenticated)
                        {
                            checkContentToDownload();
                        }
                    };

                // The first scan fills the queue and the id set without raising
                // OnImagesToDownload.
                checkContentToDownload(false);
            }
        }

        public int ImageDownloadQueueSize
        {
            get
            {
                return _imageDownloadQueue.Count;
            }
        }

        public void DeleteAllDownloadedTextures()
        {
            if (Directory.Exists(_texturesStoragePath))
            {
                Directory.Delete(_texturesStoragePath, true);
            }
        }

        private void checkContentToDownload(bool promptImagesDownload = true)
        {
            // If the manifest has no image list, the id set is left empty and the queue untouched.
            _downloadedImageIds.Clear();

            if (_rootModel.StoreManifest.Images != null)
            {
                // Clearing first means a rescan rebuilds the queue instead of appending
                // duplicates.
                _imageDownloadQueue.Clear();

                if (!Directory.Exists(_texturesStoragePath))
                {
                    _log.Info("images content directory doesn't exist, will create it...");
                    Directory.CreateDirectory(_texturesStoragePath);
                }

                _log.Info ("checking if all images are downloaded...");

                string missingIds = string.Empty;
                foreach (var image in _rootModel.StoreManifest.Images)
                {
                    var path = getImageFilePath(image.Id);

                    var exists = File.Exists(path);

                    if (exists)
                    {
                        _downloadedImageIds.Add(image.Id);
                    }
                    else
                    {
                        missingIds += image.Id + " ";
                        _imageDownloadQueue.Enqueue(image);
                    }
                }

                if (missingIds.Length > 0)
                {
                    _log.Info("Files are missing for image ids: {0}", missingIds);
                }
                else
                {
                    _log.Info("All images have been checked and are downloaded");
                }

                // Raised only when prompting is asked for and something is missing, and it carries
                // the missing count.
                if (promptImagesDownload && _imageDownloadQueue.Count > 0)
                {
                    OnImagesToDownload.Invoke(_imageDownloadQueue.Count);
                }
            }
        }

        public void StartDownloadingContent()
        {
            // The flag is cleared only when the last download finishes, so repeated calls during a
            // batch start nothing. Three chains run in parallel.
            if (!_processsingDownloadQueue)
            {
                _log.Info("Starting content download");
                _processsingDownloadQueue = true;
                downloadNextMissingImage(3);
            }
        }

        private void garbageCollectCacheFiles()
        {
            if (Directory.Exists(_texturesStoragePath) && _rootModel.StoreManifest.Images != null)
            {
                _log.Info("garbage collecting downloaded content files...");

                List<string> filesToKeep = new List<string>();
                // Any file whose path is not derived from a current manifest id gets deleted. A
                // manifest without an image list deletes nothing.
                foreach (var image in _rootModel.StoreManifest.Images)
                {
                    filesToKeep.Add(getImageFilePath(image.Id).Replace("\\", "/"));
                }

                string[] files = Directory.GetFiles(_texturesStoragePath);
                foreach (string file in files)
                {
                    // Separators are normalized on both sides so that Windows backslash paths
                    // compare equal to the kept paths.
                    string filePath = file.Replace("\\", "/");
                    if (!filesToKeep.Contains(filePath))
                    {
                        _log.Info("deleting file {0} because it's not in store manifest anymore", filePath);
                        File.Delete(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Each call from a success callback keeps its chain going with one more image. Example:
        /// with 5 queued and 3 chains, images 1 to 3 start, and each success dequeues the next
        /// until the queue is empty.
        /// </summary>
        private void downloadNextMissingImage(int concurrentDownloads = 1)
        {
            if (_imageDownloadQueue.Count > 0)
            {
                invokeOnDownloadProgress();

                // The count is clamped, and the loop stops once the queue is empty: an image already
                // on disk succeeds at once and its chain dequeues more inside this loop.
                if (concurrentDownloads > _imageDownloadQueue.Count)
                {
                    concurrentDownloads = _imageDownloadQueue.Count;
                }

                for (int i = 0; i < concurrentDownloads && _imageDownloadQueue.Count > 0; i++)
                {
                    var image = _imageDownloadQueue.Dequeue();
                    _log.Info("starting download for image id {0}", image.Id);

                    downloadImageFile(image.Id, image.Url, getImageFilePath(image.Id),    () =>
                        {
                            downloadNextMissingImage();
                        },   () =>
                        {
                            // A failed image goes to the back, so the other queued images are
                            // tried before it again.
                            _imageDownloadQueue.Enqueue(image);
                            _log.Info("image download failed, the image was put back at the end of the queue");
                            if (_socket.IsOpen)
                            {
                                _log.Info("image download failed but connectivity is ok, calling downloadNextMissingImage()");
                                // Retries with a single chain, replacing the one this failure
                                // ended.
                                downloadNextMissingImage(1);
                            }
                            else
                            {
                                _log.Info("image download failed and connectivity is lost, incrementing _downloadSlotsWaitingForSocketOpen");
                                _downloadSlotsWaitingForSocketOpen++;
                            }
                        }); 
                }
            }
            else if (_downloadsInProgress == 0)
            {
                // An empty queue with nothing in flight is reached by the chain whose request
                // finished last. An empty queue at StartDownloadingContent also ends the batch at
                // once.
                onLastImageDownloadFinished();
            }
            else
            {
                invokeOnDownloadProgress();
            }
        }

        private void invokeOnDownloadProgress()
        {
            OnDownloadProgress.Invoke(_imageDownloadQueue.Count + _downloadsInProgress);
        }

        private void  downloadImageFile(int id, string url, string path, Action successCallback, Action errorCallback)
        {
            if (File.Exists(path)) //this can happen is the image is downloaded elsewhere in app between the concurrent batches
            {
                _log.Info("won't download image because already exists path \"{0}\", it was probably downloaded in the meantime...", path);
                successCallback();
                return;
            }

            _downloadsInProgress++;

            HTTPRequest request = new HTTPRequest(new Uri(url),  (req, res) =>
                {
                    // Decremented before the callbacks, so the last finishing chain sees zero in
                    // flight and ends the batch.
                    _downloadsInProgress--;

                    if (res != null && res.IsSuccess)
                    {
                        _log.Info("image {0} succesfully downloaded", id);
                        // Written before the success callback, so the next scan finds the file.
                        File.WriteAllBytes(path, res.Data);
                        successCallback();
                    }
                    else
                    {
                        string message;
                        if (res != null)
                        {
                            message = res.Message;
                        }
                        else
                        {
                            message = "null response";
                        }

                        _log.Warning("image download failed with message \"{1}\" for url {0}", url, message);
                        errorCallback();
                    }
                });

            request.DisableCache = true;
            // Limits are 5 seconds to connect and 12 seconds for the request. The cache is
            // disabled, so each fetch goes to the URL.
            request.ConnectTimeout = TimeSpan.FromSeconds(5);
            request.Timeout = TimeSpan.FromSeconds(12);
            request.Send();
        }

        /// <summary>
        /// Rescans the disk, because the manifest may have changed during the downloads. The batch
        /// is over first, so images found missing again can be downloaded. Garbage collection runs
        /// only when nothing is left missing.
        /// </summary>
        private void onLastImageDownloadFinished()
        {
            _processsingDownloadQueue = false;
            checkContentToDownload();

            // Reports what the rescan left missing, which is 0 once everything is on disk. The
            // rescan itself may raise OnImagesToDownload again.
            invokeOnDownloadProgress();

            if (_imageDownloadQueue.Count == 0)
            {
                garbageCollectCacheFiles();
            }
        }

        private string getImageFilePath(int imageId)
        {
            return _texturesStoragePath + "/" + String.Format(_imageFileIdBasedFormat, imageId);
        }

        /// <summary>
        /// True for balls with a bundled texture path, or when both the full image and the
        /// thumbnail image were on disk at the last scan.
        /// </summary>
        public bool CheckBallTextureExists(BallProperties ball)
        {
            return !string.IsNullOrEmpty(ball.ResourcesTexturePath) || (_downloadedImageIds.Contains(ball.TextureImageId) && _downloadedImageIds.Contains(ball.ThumbnailTextureImageId));
        }

        public Texture GetBallTexture256(BallProperties ball)
        {
            // The 256 variant reads the thumbnail image id.
            return getBallTexture(ball.ThumbnailTextureImageId, ball.ResourcesTexture256Path);
        }

        public Texture GetBallFullTexture(BallProperties ball)
        {
            return getBallTexture(ball.TextureImageId, ball.ResourcesTexturePath);
        }

        public Texture GetBallFullTexture(LiveBallProperties ball)
        {
            return getBallTexture(ball.TextureImageId.Get(), ball.ResourcesTexturePath.Get());
        }

        private Texture getBallTexture(int imageId, string resourcesTexturePath)
        {
            var path = getImageFilePath(imageId);

            Texture texture;

            // The cached file takes precedence over the bundled resource. LoadImage replaces the
            // 1024 by 1024 placeholder with the image's own size.
            if (File.Exists(path))
            {
                var bytes = File.ReadAllBytes(path);
                 var imageTexture = new Texture2D(1024, 1024);
                imageTexture.LoadImage(bytes);
                texture = imageTexture;
            }
            else
            {
                // Resources.Load returns null when nothing exists at the path.
                texture = Resources.Load<Texture>(resourcesTexturePath);
            }

            return texture;
        }
    }
}
