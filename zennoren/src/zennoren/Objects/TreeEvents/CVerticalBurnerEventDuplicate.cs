/*
 * Builds a vertical burner event that takes its results from a linked source event instead of
 * calculating itself. GenerateCalcTasks adds nothing. Once the children are done, the source's
 * CCalcTask children are cloned under this copy, and the source's risk values and field points are
 * scaled by this event's Q divided by the source's Q. The source has to be calculated beforehand.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Objects;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Properties;
using System;
using zennoren.Model3D;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using static zennoren.Utils;

namespace zennoren.Objects.TreeEvents
{
	public class CVerticalBurnerEventDuplicate : CVerticalBurnerEvent, ITreeEventDuplicate
	{
		protected CVerticalBurnerEvent _SourceObject;

		public override void initialize()
		{
			base.initialize();

			//Source Object
			CLinkProperty prop_SourceObject = new CLinkProperty(nameof(SourceObject), this, nameof(_SourceObject))
			{
				IsVisible = false
			};
			addProperty(prop_SourceObject);
		}

		public ITreeEvent SourceObject
		{
			get
			{
				return _SourceObject;
			}
			set
			{
				setPropertyValue(nameof(SourceObject), value);
			}
		}

		protected override void GenerateCalcTasks()
		{
			//calc tasks defined in SourceObject
		}

		protected override void CalculateAfterChilds()
		{
			//Расчет копии статистикой
			//добавляем алгоритмы
			foreach (var task in _SourceObject.getChildsCast<Calculation.CCalcTask>())
			{
				var taskClone = task.Clone() as IObject;
				taskClone.setParent(this);
			}

			RiskValuesInPoints = _SourceObject.RiskValuesInPoints.ConvertAll(r => r / _SourceObject.Q * _Q);
			PointsForEntity = _SourceObject.PointsForEntity;


		}

		public override void CreateFieldPoints()
		{
			if (_SourceObject.FieldPoints != null)
			{
				if (_SourceObject.FieldPoints.IsEmpty())
				{
					// When the source's field points are empty, they are built on the source
					// first, so the copy has points to take over.
					_SourceObject.CreateFieldPoints();
				}

				FieldPoints = new CFieldPoints(_SourceObject.FieldPoints);

				FieldPoints.Scale(_Q / _SourceObject.Q);

				FieldPoints.UpdateEntities();
			}
		}


	}
}
