/*
 * Holds the task numbers 8 and 10 in one shared, mutable static list.
 */
using System.Collections.Generic;

public class ClintCityPassConfig
{
    public static List<int> StarterPackTasks = new List<int> { 8, 10};
}
