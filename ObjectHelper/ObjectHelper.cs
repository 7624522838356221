using System.Collections.Generic;
using System.ComponentModel;

namespace WpfApp1.ObjectHelper
{
    /// <summary>
    /// A combo entry: the text shown and the value stored.
    /// </summary>
    public class CategoryInfo
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// One row of the split grid, as its columns show it.
    /// </summary>
    public class SplitActionInfo
    {
        public SplitActionInfo(string start, string frame, string skip, string output, string dir, string no_act_name, string ignor_offset)
        {
            this.start = start;
            this.frame = frame;
            this.skip = skip;
            this.output = output;
            this.dir = dir;
            this.no_act_name = no_act_name;
            this.ignor_offset = ignor_offset;
        }

        public string start { get; set; }

        public string frame { get; set; }

        public string skip { get; set; }

        public string output { get; set; }

        public string dir { get; set; }

        public string no_act_name { get; set; }

        public string ignor_offset { get; set; }
    }

    /// <summary>
    /// Base of the list rows that the edit box changes in place: tells the ListView of each change.
    /// </summary>
    public abstract class NotifyInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set(ref string field, string value, string name)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class ActionListInfo : NotifyInfo
    {
        private string _action_name;

        private string _action_id;

        public ActionListInfo(string action_name, string action_id)
        {
            _action_name = action_name;
            _action_id = action_id;
        }

        public string action_name { get => _action_name; set => Set(ref _action_name, value, nameof(action_name)); }

        public string action_id { get => _action_id; set => Set(ref _action_id, value, nameof(action_id)); }
    }

    public class FileListInfo : NotifyInfo
    {
        private string _file_name;

        private string _file_id;

        public FileListInfo(string file_name, string file_id)
        {
            _file_name = file_name;
            _file_id = file_id;
        }

        public string file_name { get => _file_name; set => Set(ref _file_name, value, nameof(file_name)); }

        public string file_id { get => _file_id; set => Set(ref _file_id, value, nameof(file_id)); }
    }

    /// <summary>
    /// One action of config.json as the split reads it.
    /// </summary>
    public class ActionsInfo
    {
        public string start;

        public string frame;

        public string skip;

        public string output;

        public string dir;

        public NoActEnum no_act_name;

        [Newtonsoft.Json.JsonProperty("ignore_offset")]
        public IgnoreOffsetEnum ignor_offset;
    }

    /// <summary>
    /// 是 (1): the action's folder gets no action name.
    /// </summary>
    public enum NoActEnum
    {
        否 = 0,
        是 = 1
    }

    /// <summary>
    /// 是 (1): the action's offsets are ignored.
    /// </summary>
    public enum IgnoreOffsetEnum
    {
        否 = 0,
        是 = 1
    }

    /// <summary>
    /// The split page's type combo, in its item order.
    /// </summary>
    public enum AnimType
    {
        Player,
        Monster,
        NPC,
        Sfx
    }

    /// <summary>
    /// config.json as the split page reads it back.
    /// </summary>
    public class JsonData
    {
        public string gender_support;

        public string Special_tag;

        public string start_img;

        public int type_combobox;

        public List<JsonAction> actions;

        public class JsonAction
        {
            public string start;

            public string frame;

            public string skip;

            public string output;

            public string dir;

            public string no_act_name;

            [Newtonsoft.Json.JsonProperty("ignore_offset")]
            public string ignor_offset;
        }
    }
}
