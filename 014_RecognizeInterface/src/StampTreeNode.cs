/*
 * Shows one title-block field as "name - value" together with its layout id and area. UpdateText
 * rebuilds the label, and UpdateText and UpdateArea can either replace or extend the field.
 * InitValues and CmpValues snapshot and compare the area, name and value.
 */
using RecognizeLib;
using RecognizeCtrls;
using System.Windows.Forms;

namespace RecognizeInterface
{
	public class StampTreeNode : CommonDocumentTreeNode
	{
		private long layoutId;
        private AreaInfo areaInfo;

		private string name;
        private string value;

        private AreaInfo i_areaInfo;
        private string i_name;
        private string i_value;

		public override long LayoutId { get { return layoutId; } }
		public override AreaInfo Area { get { return areaInfo; } }

		public string StampName { get { return name; } }
        public string StampValue { get { return value; } }
		
		public StampTreeNode(string _name, string _value, long _layout, AreaInfo _area)
			: base(MakeNodeName(_name, _value))
		{
			SetupParams(_name, _value, _layout, _area);
		}

		protected void SetupParams(string _name, string _value, long _layout, AreaInfo _area)
		{
			layoutId = _layout;
			areaInfo = new AreaInfo(_area);
            name  = _name;
            value = _value;
		}

        public void UpdateText(string _value, bool _isSet = true)
        {
            // With _isSet false, the new text is appended after a space: value "ABC" plus "12"
            // becomes "ABC 12", and for name "N" the Text becomes "N - ABC 12".
            value = _isSet ? _value : value + " " + _value;
            Text = MakeNodeName(name, value);
        }

        private static string MakeNodeName(string _name, string _value)
        {
            return string.Format("{0} - {1}", _name, _value);
        }

        public void UpdateArea(AreaInfo _area, bool _isSet = true)
        {
            if (_isSet)
            {
                areaInfo = _area;
            }
            else
            {
                // Grows the stored box to the union of both boxes: (0,0)-(10,5) merged with
                // (-2,1)-(8,7) gives (-2,0)-(10,7).
                if (_area.boundLowerX < areaInfo.boundLowerX)
                    areaInfo.boundLowerX = _area.boundLowerX;

                if (_area.boundLowerY < areaInfo.boundLowerY)
                    areaInfo.boundLowerY = _area.boundLowerY;

                if (_area.boundUpperX > areaInfo.boundUpperX)
                    areaInfo.boundUpperX = _area.boundUpperX;

                if (_area.boundUpperY > areaInfo.boundUpperY)
                    areaInfo.boundUpperY = _area.boundUpperY;
            }
        }

		public void SetupParams(StampFieldParam _stampFieldParam)
		{
			SetupParams(_stampFieldParam.name, _stampFieldParam.value, _stampFieldParam.layoutId, _stampFieldParam.area);
            // Needed because Text is otherwise set only in the constructor, so SetupParams alone
            // would leave the shown label stale.
            UpdateText(_stampFieldParam.value);
            dbId = _stampFieldParam.dbId;
		}

        //Методы, выполняющиеся после загрузки документа
        public override void InitValues()
        {
            base.InitValues();

            i_areaInfo = new AreaInfo(areaInfo);
            i_name = name;
            i_value = value;
        }

        //Методы, выполняющиеся при закрытии документа
        public override void CmpValues()
        {
            // No base call here. The node counts as changed when the area bounds, name or value
            // differ from the snapshot taken in InitValues.
            isChanged = (!RecognizeUtils.EqualsAreas(i_areaInfo, areaInfo)) ||
                (i_name != name) ||
                (i_value != value);
        }
    }
}
