/*
 * A named take groups TakeData entries and, on each Animate call, drives them all to its own Time
 * and Weight. The replace flag decides whether results overwrite object parameters or add to them.
 */
using System.Collections.Generic;

namespace Syvidor.Demo.HoboLib.Anim
{
    public class Take
    {
        List<TakeData> _data;

        public string Name { get; set; }
        public int Id { get; set; }
        public float Weight { get; set; }
        public float Time { get; set; }

        public Take(string name, int id)
        {
            Name = name;
            Id = id;
            _data = new List<TakeData>();
            // Weight starts at 0, so until it is set, replace mode writes zeros and add mode
            // changes nothing.
            Weight = 0;
        }

        public void AddTakeData(TakeData take)
        {
            _data.Add(take);
        }

        public void Animate(bool replace)
        {
            foreach(var td in _data)
            {
                td.AnimateTo(Time, Weight, replace);
            }
        }
    }
}
