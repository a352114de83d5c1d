/*
 * Backs an I/O monitor screen. On construction it builds observable lists of digital input and
 * output points for each configured I/O card, plus analog points for the motion axis module when
 * one is installed. The card count and axis presence are read once from the data center when the
 * type is first used. Poll copies the live DI and DO values into the list items and raises a
 * change for each, while the analog lists are filled once and not refreshed here.
 */
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.IOCore;
using Aitex.Core.UI.MVVM;
using MECF.Framework.Common.CommonData;
using MECF.Framework.Common.IOCore;

using System;
using System.Collections.Generic;
using System.Linq;

namespace EFEM.RT.Backends
{
    public class IOMonitorViewModel : TimerViewModelBase
    {
        public const string MotionAxis = "System.MotionAxis";
        /// <summary>
        /// These fields are static, so the DATA.Poll lookups and parses happen once per process. A
        /// missing or non-numeric value makes the type's initialization throw.
        /// </summary>
        public static readonly int IoCardQuantity = int.Parse(DATA.Poll("DeviceDefine.IoCardQuantity").ToString());
        public static readonly bool MotionAxisInstalled = bool.Parse(DATA.Poll("DeviceDefine.MotionAxisInstalled").ToString());
        /// <summary>
        /// Holds one source name per card slot, indexed by card number, so IoCardQuantity must not
        /// exceed these seven entries.
        /// </summary>
        private static readonly string[] Source = { "System.dio000", "System.dio001", "System.dio002", "System.dio003", "System.dio004", "System.dio005", "System.dio006" };

        public System.Collections.ObjectModel.ObservableCollection<NotifiableIoItem> DiItemList { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<NotifiableIoItem> DoItemList { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<NotifiableIoItem> AiItemList { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<NotifiableIoItem> AoItemList { get; set; }


        public IOMonitorViewModel() : base("IOMonitorViewModel")
        {
            Init();
        }

        private void Init()
        {
            #region DI
            // The null checks mean each list is built only once per instance; calling Init again
            // keeps the existing lists.
            if (DiItemList == null)
            {
                DiItemList = new System.Collections.ObjectModel.ObservableCollection<NotifiableIoItem>();
                // Points from card 0 come first, then card 1, and so on. A card whose source has
                // no DI list is skipped.
                for (int boardCount = 0; boardCount < IoCardQuantity; boardCount++)
                {
                    List<DIAccessor> DIList = Aitex.Core.RT.IOCore.IO.GetDiList(Source[boardCount]);
                    if (DIList == null)
                        continue;

                    foreach (DIAccessor io in DIList)
                    {
                        var item = new NotifiableIoItem()
                        {
                            Name = io.Name,
                            Index = io.Index,
                            Description = io.Description,
                            BoolValue = io.Value,
                            Address = io.Addr,
                        };
                        DiItemList.Add(item);
                    }
                }
                InvokePropertyChanged("DiItemList");
            }
            #endregion

            #region DO
            if (DoItemList == null)
            {
                DoItemList = new System.Collections.ObjectModel.ObservableCollection<NotifiableIoItem>();
                for (int boardCount = 0; boardCount < IoCardQuantity; boardCount++)
                {
                    // Same pass as the DI section, run over each card's outputs.
                    List<DOAccessor> DOList = Aitex.Core.RT.IOCore.IO.GetDoList(Source[boardCount]);
                    if (DOList == null)
                        continue;

                    foreach (DOAccessor io in DOList)
                    {
                        var item = new NotifiableIoItem()
                        {
                            Name = io.Name,
                            Index = io.Index,
                            Description = io.Description,
                            BoolValue = io.Value,
                            Address = io.Addr,
                        };
                        DoItemList.Add(item);
                    }
                }
                InvokePropertyChanged("DoItemList");

            }
            #endregion

            #region Motion Axis Module
            // Without the motion axis module, AiItemList and AoItemList stay null.
            if (MotionAxisInstalled)
            {
                #region AI
                if (AiItemList == null)
                {
                    this.AiItemList = new System.Collections.ObjectModel.ObservableCollection<NotifiableIoItem>();
                    // All analog points come from the single MotionAxis source rather than from
                    // the per-card sources.
                    List<AIAccessor> AIList = Aitex.Core.RT.IOCore.IO.GetAiList(MotionAxis);

                    if (AIList != null)
                    {
                        foreach (AIAccessor io in AIList)
                        {
                            // Analog items fill ShortValue rather than BoolValue.
                            var item = new NotifiableIoItem()
                            {
                                Name = io.Name,
                                Index = io.Index,
                                Description = io.Description,
                                ShortValue = io.Value,
                                Address = io.Addr,
                            };
                            this.AiItemList.Add(item);
                        }
                    }
                    InvokePropertyChanged("AiItemList");
                }
                #endregion

                #region AO
                if (AoItemList == null)
                {
                    this.AoItemList = new System.Collections.ObjectModel.ObservableCollection<NotifiableIoItem>();
                    List<AOAccessor> AOList = Aitex.Core.RT.IOCore.IO.GetAoList(MotionAxis);

                    if (AOList != null)
                    {
                        foreach (AOAccessor io in AOList)
                        {
                            var item = new NotifiableIoItem()
                            {
                                Name = io.Name,
                                Index = io.Index,
                                Description = io.Description,
                                ShortValue = io.Value,
                                Address = io.Addr,
                            };
                            this.AoItemList.Add(item);
                        }
                    }
                    InvokePropertyChanged("AoItemList");
                }
                #endregion
            }
            #endregion
        }

        protected override void Poll()
        {
            // Collects one "1" or "0" per point, DI first then DO.
            string[] io = new string[DiItemList.Count + DoItemList.Count];
            int i = 0;
            foreach (NotifiableIoItem item in DiItemList)
            {
                // Values are looked up by point name in the IO tables, so each item's Name must
                // exist there.
                item.BoolValue = Aitex.Core.RT.IOCore.IO.DI[item.Name].Value;
                // Raised by hand so that anything bound to the item sees each polled value.
                item.InvokePropertyChanged("BoolValue");
                io[i++] = item.BoolValue ? "1" : "0";
            }

            foreach (NotifiableIoItem item in DoItemList)
            {
                item.BoolValue = Aitex.Core.RT.IOCore.IO.DO[item.Name].Value;
                item.InvokePropertyChanged("BoolValue");
                io[i++] = item.BoolValue ? "1" : "0";
            }
        }
    }
}
