/*
 * Carries a message and severity level over the plug-in event channel; RTKBaseViewModel.Handle
 * turns levels 0, 1 and 2 into [I], [W] and [E] log lines.
 */
using Component;
using Component.TPLink;
using RTKBase;

namespace RTKBase
{
    public class NoticeEvent : IPlugInEvent
    {
        /// <summary>
        /// 输出等级：
        /// 0-Info输出信息
        /// 1-Warning警告信息
        /// 2-Err错误信息
        /// </summary>
        public int Level { get; private set; }
        /// <summary>
        /// 输出信息
        /// </summary>
        public string Msg { get; private set; }

        public NoticeEvent(int level, string msg)
        {
            Level = level;
            Msg = msg;
        }
    }
}
