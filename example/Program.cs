// Пример делает работу движка: строит сцену, крутит кадры и читает команды, по одной в строке.
// Аргумент — адрес игрового сервера; без него интернета нет.
using UnityEngine;

var scene = new Scene(args.Length > 0 ? args[0] : null);
System.Console.Write(scene.Show());
string line;
while (!Application.quit && (line = System.Console.ReadLine()) != null)
{
    scene.Do(line);
    System.Console.Write(scene.Show());
}
