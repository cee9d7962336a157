# Stand-in for the CAD host, installed for one release (R17.0), as its own setup leaves it for the
# custom actions to find (sourced by example/start.sh, after stubs/registry/fresh-windows.sh): its
# machine profile key with AcadLocation and an empty Applications key, the user's profile with its
# support folders, and the folder AcadLocation names, with Fonts and the support files that the
# Czech install appends to.

# cad_host DIR: the CAD folder in DIR/cad, its keys in the registry stand-in under DIR.
cad_host()
{
    local strCad="$1/cad" strProfile='Software\Autodesk\AutoCAD\R17.0\ACAD-5001:409' strFile
    mkdir -p "$strCad/Fonts" "$strCad/Support" "$strCad/UserDataCache/Support"
    for strFile in acad.pat acadiso.pat; do
        printf '*SOLID, Solid fill\n45, 0,0, 0,.125\n' > "$strCad/UserDataCache/Support/$strFile"
    done
    for strFile in acad.lin acadiso.lin; do
        printf '*CONTINUOUS,Solid line ____\nA,0\n' > "$strCad/UserDataCache/Support/$strFile"
    done
    reg_key "$1/registry/LocalMachine" "$strProfile" "AcadLocation=$strCad"
    reg_key "$1/registry/LocalMachine" "$strProfile\\Applications"
    reg_key "$1/home/.mono/registry/CurrentUser" "$strProfile\\Profiles\\<<Unnamed Profile>>\\General" \
        "ACAD=$strCad/Support;$strCad/UserDataCache/Support"
}
