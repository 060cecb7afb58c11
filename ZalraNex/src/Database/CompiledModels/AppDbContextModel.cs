using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using ZalraNex.Database;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ZalraNex.Database.CompiledModels
{
    [DbContext(typeof(AppDbContext))]
    public partial class AppDbContextModel : RuntimeModel
    {
        /// <summary>
        /// True only when the AppContext switch exists and is set to true; a missing switch leaves
        /// the default thread-based initialization below.
        /// </summary>
        private static readonly global::System.Boolean _useOldBehavior31751 =
            global::System.AppContext.TryGetSwitch("Microsoft.EntityFrameworkCore.Issue31751", out var enabled31751) && enabled31751;

        static AppDbContextModel()
        {
            var model = new AppDbContextModel();

            if (_useOldBehavior31751)
            {
                model.Initialize();
            }
            else
            {
                // Initialize runs on its own thread with a 10 * 1024 * 1024 = 10,485,760 byte
                // stack, and Join blocks the static constructor until it finishes, so
                // FinalizeModel never sees a partly built model.
                var thread = new global::System.Threading.Thread(start: model.Initialize, maxStackSize: 10 * 1024 * 1024);
                thread.Start();
                thread.Join();
            }

            // Set once by the static constructor, so every read of Instance returns this same
            // finalized model.
            _instance = (AppDbContextModel)model.FinalizeModel();
        }

        private AppDbContextModel()
            : base(false, new global::System.Guid("471b893c-8d1c-4ac1-b162-468ce0363b60"), 175, 0)
        {
        }

        private static AppDbContextModel _instance;
        public static new IModel Instance => _instance;

        partial void Initialize();
    }
}
