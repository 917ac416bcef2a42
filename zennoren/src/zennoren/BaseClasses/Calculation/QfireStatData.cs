/*
 * Plain holders for a statistics table: a row with an index and two values, and a table with a
 * caption, column headers and the indices it lists; the static strings are the captions
 * QfireStatistics uses.
 */
namespace zennoren.BaseClasses.Calculation
{
  public class QfireStatDataRow
  {
    public QfireStatDataInd Ind { get; set; }
    public double A { get; set; }
    public double B { get; set; }
  }

  public class QfireStatDataTable
  {
    public string Caption;
    public string[] Headers { get; set; }
    public QfireStatDataInd[] Data { get; set; }

    public static string Table1Caption =
        "Таблица\u00A0П1.3 Методики";
    public static string Table2Caption =
        "Таблица П1.4 Методики (более 10 тыс. м²)";
    public static string Table3Caption =
        "Таблица П1.5 Методики (АЭС)";
    public static string Table4Caption =
        "Иванов И.И., Петров П.П., Сидоров С.С., Кузнецов К.К., Смирнов С.С. Статистические данные по частотам возникновения пожаров на различных производственных и складских объектах";
  }
}
