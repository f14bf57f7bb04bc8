/*
 * Loads thumbnails for ImageInfo items on background threads and hands each result to a callback
 * on the dispatcher of the thread that built the loader. Add puts an item into a queue and a
 * loading list under the queue's lock. A BackgroundWorker loop polls that queue and, for each free
 * slot in a fixed thread array, dequeues one item and starts a background thread for it. That
 * thread calls DefaultLoadingMothed with the configured size, then posts DefaultLoadedMothed to
 * the dispatcher, and reports failures through LoadError. Dispose asks the loop to stop; when it
 * ends, the threads still held in the array are aborted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using ZalroLor.BaseType;
using System.Windows.Threading;
using ZalroLor.Methods;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ZalroLor.Controls
{
    public class ImageThumbnailLoader
    {
        /// <summary>
        /// 调配器
        /// </summary>
        private BackgroundWorker allocationWorker = new BackgroundWorker();
        /// <summary>
        /// 队列
        /// </summary>
        private Queue<ImageInfo> queue = new Queue<ImageInfo>();
        /// <summary>
        /// 正在处理的项
        /// </summary>
        private List<ImageInfo> loading = new List<ImageInfo>();
        /// <summary>
        /// Add appends each queued item here as well as to loading, but the finally block in a load
        /// thread removes items only from loading.
        /// </summary>
        private List<ImageInfo> history = new List<ImageInfo>();
        /// <summary>
        /// Holds one slot for each load thread; its length is set from threadNum. A slot that is
        /// null or holds a Stopped thread is free for the next item.
        /// </summary>
        private Thread[] downWorkers;
        /// <summary>
        /// 缩略图大小
        /// </summary>
        private Size thumbnailSize = new Size(100, 100);

        /// <summary>
        /// Captured on the constructing thread, so every loaded callback runs there rather than on
        /// a load thread.
        /// </summary>
        private Dispatcher dispatcher;
        private ImageThumbnailLoader() 
        {
            dispatcher = Dispatcher.CurrentDispatcher;
            // A missing file gives a null thumbnail, and that null is still passed on to the
            // loaded callback.
            DefaultLoadingMothed = (imgInfoEx,size) =>
            {
                string fullname = imgInfoEx.FullName;
                if (
                   !(File.Exists(fullname))
                  )
                {
                    return null;
                }
                return ImageHelper.GetThumbnail(fullname, size);
            };
            // Stores the result even when it is null. The loader ignores the returned bool.
            DefaultLoadedMothed = (imgInfoEx, thumbnail) =>
            {
                imgInfoEx.SetThumbnail(thumbnail);
                return true;
            };

            // CancelAsync in Dispose throws InvalidOperationException unless this is set.
            allocationWorker.WorkerSupportsCancellation = true;
            allocationWorker.DoWork += AllocationWorker_DoWork;
            allocationWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AllocationWorker_RunWorkerCompleted);

            allocationWorker.RunWorkerAsync();
        }
        /// <param name="thumbnailSize"></param>
        /// <param name="threadNum"></param>
        public ImageThumbnailLoader(Size thumbnailSize, int threadNum = 2)
            :this()
        {
            // This is the largest number of loads that can run at once. For example, ImageViewer
            // passes 5.
            downWorkers = new Thread[threadNum];
            this.thumbnailSize = thumbnailSize;
        }
        /// <summary>
        /// 加载缩略图方法
        /// </summary>
        public Func<ImageInfo, Size, BitmapSource> DefaultLoadingMothed { get; set; }
        /// <summary>
        /// 加载缩略图后 方法
        /// </summary>
        public Func<ImageInfo, BitmapSource, bool> DefaultLoadedMothed { get; set; }
        /// <summary>
        /// 填充
        /// </summary>
        /// <param name="imgInfo"></param>
        public void Add(ImageInfo imgInfo)
        {
            // Items still queued or loading are skipped. An item whose load has finished may be
            // queued again. The queue and lists are shared with the load threads, so each use
            // holds the queue's lock.
            lock (queue)
            {
                // Contains takes the same lock again; Monitor locks are reentrant, so this does
                // not block.
                if (!(Contains(imgInfo)))
                {
                    queue.Enqueue(imgInfo);
                    loading.Add(imgInfo);
                    history.Add(imgInfo);
                }
            }
        }
        /// <summary>
        /// 是否存在
        /// </summary>
        /// <param name="imgInfoEx"></param>
        /// <returns></returns>
        public bool Contains(ImageInfo imgInfoEx)
        {
            lock (queue)
            {
                return loading.Contains(imgInfoEx);
            }
        }
        /// <summary>
        /// 是否停止
        /// </summary>
        public bool IsStop
        {
            get
            {
                // Becomes true once the dispatch loop has returned after Dispose. ImageViewer
                // builds a new loader when it sees this.
                return !(allocationWorker.IsBusy);
            }
        }
        /// <summary>
        /// Raised on the load thread, not the dispatcher, with the item as sender.
        /// </summary>
        public event ErrorEventHandler LoadError;
        public void Dispose()
        {
            // This only sets CancellationPending. The loop sees it on its next pass, after a sleep
            // of at most 200 ms.
            allocationWorker.CancelAsync();
            allocationWorker.Dispose();
        }

        #region 预备内存清理
        private void preClear()
        {
        }
        #endregion

        #region 调配
        private void AllocationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!allocationWorker.CancellationPending)
            {
                #region 调配
                if (queue.Count > 0)
                {
                    bool started = false;
                    // Starts at most one thread per pass because of the break. With 2 slots and 5
                    // items queued, the first two passes fill slots 0 and 1. The third pass finds
                    // no free slot and sleeps.
                    for (int i = 0; i < downWorkers.Length; i++)
                    {
                        // A finished thread's slot is cleared and then reused in the same pass.
                        if ((downWorkers[i] != null) && (downWorkers[i].ThreadState == System.Threading.ThreadState.Stopped))
                        {
                            downWorkers[i] = null;
                        }
                        if (downWorkers[i] == null)
                        {
                            started = true;
                            ImageInfo value;
                            lock (queue)
                            {
                                // Dequeued under the lock because Add enqueues from other threads.
                                value = this.queue.Dequeue();
                            }
                            downWorkers[i] = new Thread(obj =>
                            {
                                // Failures while loading go to LoadError with the queued item as
                                // sender. The finally drops the item from loading either way, so
                                // Contains turns false and the same item can be added again.
                                try
                                {
                                    ImageInfo imgInfoEx = obj as ImageInfo;
                                    BitmapSource thumbnail = null;
                                    if (DefaultLoadingMothed != null)
                                    {
                                        thumbnail = DefaultLoadingMothed(imgInfoEx, thumbnailSize);
                                    }
                                    // BeginInvoke returns at once, so the finally block can remove
                                    // the item from loading before the loaded callback has run.
                                    dispatcher.BeginInvoke(new Action
                                    (() =>
                                        {
                                            if (DefaultLoadedMothed!=null)
                                            {
                                                DefaultLoadedMothed(imgInfoEx, thumbnail);
                                            }
                                        }
                                    ));
                                }
                                catch (ThreadAbortException ex) { if (LoadError != null) LoadError(value, new ErrorEventArgs(ex)); }
                                catch (Exception ex) { if (LoadError != null) LoadError(value, new ErrorEventArgs(ex)); }
                                finally { lock (queue) { loading.Remove(value); } preClear(); }
                            });
                            downWorkers[i].Name = "ImageThumbnailLoader" + i;
                            // Background threads do not keep the process alive.
                            downWorkers[i].IsBackground = true;
                            downWorkers[i].Start(value);
                            break;
                        }
                    }
                    // Every slot is busy, so the loop waits 100 ms before it scans again.
                    if (!started)
                    {
                        Thread.Sleep(100);
                    }
                }
                else
                {
                    //空包弹
                    Thread.Sleep(200);
                }
                #endregion
            }
        }

        /// <summary>
        /// Runs once the loop has exited. An abort that lands inside a load is caught there and
        /// reported through LoadError.
        /// </summary>
        private void AllocationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            foreach (Thread thread in downWorkers)
            {
                if (thread != null)
                {
                    thread.Abort();
                }
            }
        }
        #endregion
    }
}
