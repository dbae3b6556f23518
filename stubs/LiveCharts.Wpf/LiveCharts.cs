// Stand-in for LiveCharts (core), which no registry here serves: chart values, series collections and
// the mappers that turn a value into a chart point, with only the members the app calls.
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Windows;
using LiveCharts.Configurations;
using LiveCharts.Wpf;

namespace LiveCharts
{
    public class ChartValues<T> : ObservableCollection<T> { }

    public class SeriesCollection : ObservableCollection<LineSeries> { }

    public static class Charting
    {
        private static readonly ConcurrentDictionary<Type, IPointMapper> mappers = new ConcurrentDictionary<Type, IPointMapper>();

        public static void For<T>(CartesianMapper<T> mapper) => mappers[typeof(T)] = mapper;

        internal static IPointMapper GetMapper(Type type) => mappers.TryGetValue(type, out var mapper) ? mapper : null;
    }
}

namespace LiveCharts.Configurations
{
    public interface IPointMapper
    {
        Point Map(object value);
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();
    }

    public class CartesianMapper<T> : IPointMapper
    {
        private Func<T, double> x;
        private Func<T, double> y;

        public CartesianMapper<T> X(Func<T, double> predicate)
        {
            x = predicate;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> predicate)
        {
            y = predicate;
            return this;
        }

        public Point Map(object value) => new Point(x((T)value), y((T)value));
    }
}
