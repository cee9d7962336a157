#!/bin/bash
# Starts the example setup host on a folder of its own, as the product's setup would: lays out the
# stand-ins for a fresh Windows registry and the CAD host, and the product files as the setup leaves
# them before the custom actions run, then calls Setup.exe under Mono.
#   example/start.sh install [DIR] [/language=FR] [/acad=R17] [/host=AD]   no DIR: a new temporary one
#   example/start.sh uninstall|rollback DIR [/host=AD]
#   example/start.sh layout DIR     lays the product files out again (and the stand-ins, in a new DIR)
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
ACTION=$1
shift || true
if [ $# -gt 0 ] && [[ $1 != /*=* ]]; then
    DIR=$1
    shift
elif [ "$ACTION" = install ]; then
    DIR=$(mktemp -d)
fi
case "$ACTION" in install|uninstall|rollback|layout) [ -n "$DIR" ] ;; *) false ;; esac ||
    { sed -n '5,7p' "$0" >&2; exit 2; }
mkdir -p "$DIR"
DIR=$(cd "$DIR" && pwd)
DATA="$DIR/data/Welvidex/AdvanceConcrete/2010/Support"

layout()
{
    local strCountry strList
    if [ ! -d "$DIR/registry" ]; then
        source "$HERE/../stubs/registry/fresh-windows.sh"
        source "$HERE/../stubs/cad-host/cad-host.sh"
        fresh_windows "$DIR"
        cad_host "$DIR"
    fi
    mkdir -p "$DIR/target/Bin/RGS" "$DIR/common/Welvidex" "$DIR/common86/Welvidex" "$DIR/menu" \
        "$DIR/programs" "$DIR/windows" "$DIR/system32"
    echo "Welvidex shared files" > "$DIR/common/Welvidex/ReadMe.txt"
    for strList in TALLAVANBelgiumSymbol.shx TALLAVANDutchSymbol.shx cadkon.shx; do
        echo "$strList" > "$DIR/target/Bin/$strList"
    done
    printf '*ZEM_OBECNE, Czech ground\n45, 0,0, 0,.5\n' | tee "$DIR/target/Bin/acad.pat" > "$DIR/target/Bin/acadiso.pat"
    printf '*PLOT,Fence ---x---\nA,.5,-.2,["X",cadkon.shx,S=.1],-.2\n' | tee "$DIR/target/Bin/acad.lin" > "$DIR/target/Bin/acadiso.lin"
    cat > "$DIR/target/Bin/RGS/Controls10.rgs" <<'RGS'
HKCR
{
	NoRemove CLSID
	{
		ForceRemove {6F3A1C21-2B7D-4E55-9A1B-0C2D3E4F5A61} = s 'RebarView Class'
		{
			ProgID = s 'Welvidex.RebarView.1'
			VersionIndependentProgID = s 'Welvidex.RebarView'
			InprocServer32 = s '%MODULE%Controls10.dll'
			{
				val ThreadingModel = s 'Apartment'
			}
			'TypeLib' = s '{0B8D6A52-93C4-4F0E-8E61-2A7C5D3B9F10}'
		}
		ForceRemove {6F3A1C22-2B7D-4E55-9A1B-0C2D3E4F5A61} = s 'BarList Class'
		{
			ProgID = s 'Welvidex.BarList.1'
			VersionIndependentProgID = s 'Welvidex.BarList'
			InprocServer32 = s '%MODULE%Controls10.dll'
			{
				val ThreadingModel = s 'Apartment'
			}
			'TypeLib' = s '{0B8D6A52-93C4-4F0E-8E61-2A7C5D3B9F10}'
		}
	}
}
RGS
    for strCountry in Belgium Canada France Germany Italy Netherlands Poland Romania Switzerland US Czech Sweden; do
        mkdir -p "$DATA/Symbol/Formwork/$strCountry" "$DATA/Symbol/Reinforcement/$strCountry"
        [ $strCountry = Sweden ] && continue
        for strList in Bars 'Bars & Fabrics' Fabrics Formwork 'Bar supports'; do
            mkdir -p "$DATA/Template/List/$strCountry/$strList"
        done
    done
    mkdir -p "$DATA/Symbol/Dynamic Reinforcement" "$DATA/Symbol/User"
}

if [ "$ACTION" = layout ] || [ ! -d "$DIR/registry" ]; then
    layout
fi
[ "$ACTION" != layout ] || exit 0

export HOME="$DIR/home" MONO_REGISTRY_PATH="$DIR/registry" MONO_IOMAP=all
mono "$HERE/bin/Debug/net48/Setup.exe" "$ACTION" "/targetDir=$DIR/target\\" \
    "/commonAppDataDir=$DIR/data\\" "/commonFilesDir=$DIR/common\\" "/commonFilesx86Dir=$DIR/common86\\" \
    "/programFilesDir=$DIR/programs\\" "/winDir=$DIR/windows\\" "/sysDir=$DIR/system32\\" \
    "/programsMenuDir=$DIR/menu\\" "$@"

echo "Results in $DIR:"
echo "  registry: $DIR/registry/LocalMachine, $DIR/registry/ClassesRoot, $HOME/.mono/registry/CurrentUser"
echo "  start menu: $DIR/menu/Welvidex"
echo "  lists and symbols: $DATA/Template/List, $DATA/Symbol"
echo "  CAD fonts: $DIR/cad/Fonts"
